/*
 * One node of a workflow: ParentId holds the parent's NodeId, ReplyType the reply that leads to
 * it, and it also names its template, subject and sender configuration.
 */
namespace Models.Dto.Workflows
{
    public class WorkflowNodeDto
    {
        public long Id { get; set; }
        public long? WorkFlowId { get; set; }
        public long? TemplateId { get; set; }
        public int TemplateType { get; set; }
        public int? TemplateCategoryId { get; set; }
        public string? ParentId { get; set; }
        public string? NodeId { get; set; }
        public string? NodeType { get; set; }
        public int ReplyType { get; set; }
        public string? Subject { get; set; }
        public long? EmailId { get; set; }
    }
}
