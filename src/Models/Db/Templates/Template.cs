/*
 * A tenant's message template in a workspace with subject, content and an optional feedback
 * heading. Its feedback responses are child rows, SurveyReminders lists campaigns using it as
 * email template, and soft-deleted rows are filtered.
 */
using Models.Db.Campaigns;

namespace Models.Db.Templates
{
    public class Template
    {
        public long Id { get; set; }
        public Guid TenantId { get; set; }
        public long WorkspaceId { get; set; }
        public int? TemplateCategoryId { get; set; }
        public int TemplateTypeId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Subject { get; set; }
        public string? Placeholder { get; set; }
        public string Content { get; set; } = string.Empty;
        public string? FeedbackResponseHeading { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public ICollection<TemplateFeedbackResponse>? TemplateFeedbackResponses { get; set; }
        public ICollection<Campaign>? SurveyReminders { get; set; }
    }
}
