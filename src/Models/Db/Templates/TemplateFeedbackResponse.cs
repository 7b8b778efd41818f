/*
 * One reply choice of a template: label, reply type number and whether it is active.
 */
namespace Models.Db.Templates
{
    public class TemplateFeedbackResponse
    {
        public long Id { get; set; }
        public long TemplateId { get; set; }
        public Guid TenantId { get; set; }
        public string Label { get; set; } = string.Empty;
        public int ReplyType { get; set; }
        public bool Active { get; set; }
    }
}
