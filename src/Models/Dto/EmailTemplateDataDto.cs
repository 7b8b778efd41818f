/*
 * Describes one email for a single receiver: subject, optional HTML, a server path, optional
 * template name and optional string parameters.
 */
namespace Models.Dto
{
    public class EmailTemplateDataDto
    {
        public string ReceiverEmail { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string? PlanHtml { get; set; }
        public string ServerPath { get; set; } = string.Empty;
        public string? EmailTemplateName { get; set; }
        public Dictionary<string, string>? Parameters { get; set; }
    }
}
