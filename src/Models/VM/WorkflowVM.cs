using Models.Dto.Workflows;

namespace Models.VM
{
    /// <summary>
    /// Carries a new workflow: its workspace, name, status and the list of nodes that form it.
    /// </summary>
    public class WorkflowVM
    {
        public long WorkspaceId { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Status { get; set; }
        public List<WorkflowNodeDto> WorkflowNodeList { get; set; } = new();
    }
}
