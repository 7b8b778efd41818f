/*
 * A saved workflow with its id, name, creation time and full node list.
 */
namespace Models.Dto.Workflows
{
    public class WorkFlowDto
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public DateTime CreatedOn { get; set; }
        public List<WorkflowNodeDto> WorkflowNodeList { get; set; } = new();
    }
}
