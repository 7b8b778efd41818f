/*
 * Template for output. MappingProfile fills TemplateResponses with only the active feedback
 * responses and leaves CreatedAt null; FeedbackResponses and Usage have no like-named member on
 * Template, so mapping leaves them at their defaults.
 */
namespace Models.Dto.Templates
{
    public class TemplateDto
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Subject { get; set; }
        public string? Placeholder { get; set; }
        public int? TemplateCategoryId { get; set; }
        public int TemplateTypeId { get; set; }
        public string? FeedbackResponseHeading { get; set; }
        public string Content { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public string? CreatedAt { get; set; }
        public TemplateFeedbackResponseDto[] TemplateResponses { get; set; } = [];
        public List<TemplateFeedbackResponseDto> FeedbackResponses { get; set; } = new();
        public int Usage { get; set; }
    }
}
