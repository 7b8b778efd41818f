/*
 * Carries the input for a template: workspace, name, subject, content and category; a feedback
 * template also carries a heading and its responses, each with a label, reply type and active
 * flag.
 */
using Models.Dto.Templates;

namespace Models.VM
{
    public class TemplateVM
    {
        public long WorkspaceId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Subject { get; set; }
        public string? Placeholder { get; set; }
        public string Content { get; set; } = string.Empty;
        public int? TemplateCategoryId { get; set; }
        public int TemplateTypeId { get; set; }
        public string? FeedbackResponseHeading { get; set; }
        public TemplateFeedbackResponseDto[]? TemplateResponses { get; set; }
    }
}
