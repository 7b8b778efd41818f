/*
 * One step of a workflow. Nodes link to each other by the strings NodeId and ParentId, not by
 * database keys; ReplyType holds the node's reply value, which in the example matches a template
 * response's ReplyType. Each node names a template, subject and separate email and SMS senders.
 */
using Models.Db.Config;

namespace Models.Db.WorkFlows
{
    public class WorkFlowNode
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
        public string Subject { get; set; } = string.Empty;
        public long? EmailConfigurationId { get; set; }
        public Configuration? EmailConfiguration { get; set; }
        public long? SMSConfigurationId { get; set; }
        public Configuration? SMSConfiguration { get; set; }
    }
}
