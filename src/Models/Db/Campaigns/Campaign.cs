/*
 * A tenant's campaign in a workspace, tying optional email and SMS senders, templates and a
 * workflow through nullable ids paired with navigations. The context maps the doubled
 * Configuration and Template navigations explicitly, hides soft-deleted rows and stamps CreatedAt
 * on insert.
 */
using Models.Db.Config;
using Models.Db.Templates;
using Models.Db.WorkFlows;
using Shared.Constant.Enums;

namespace Models.Db.Campaigns
{
    public class Campaign
    {
        public long Id { get; set; }
        public Guid TenantId { get; set; }
        public long WorkspaceId { get; set; }
        public string Name { get; set; } = string.Empty;
        public int CampaignTypeId { get; set; }
        /// <summary>
        /// A plain int, although the context marks the category relationship as not required.
        /// </summary>
        public int CampaignsCategoryId { get; set; }
        public CampaignsCategory? CampaignsCategory { get; set; }
        /// <summary>
        /// A null id means no related row; the SMS, template and workflow ids behave the same.
        /// </summary>
        public long? EmailConfigId { get; set; }
        public Configuration? EmailConfig { get; set; }
        public long? SMSConfigId { get; set; }
        public Configuration? SMSConfig { get; set; }
        public long? EmailTemplateId { get; set; }
        public Template? EmailTemplate { get; set; }
        public long? SMSTemplateId { get; set; }
        public Template? SMSTemplate { get; set; }
        public long? WorkFlowId { get; set; }
        public WorkFlow? WorkFlow { get; set; }
        public long? AIPromptId { get; set; }
        public int PlatFormType { get; set; }
        public string? InitialNotes { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public bool IsActive { get; set; }
        public CampaignStatus Status { get; set; }
        public AudienceType AudienceType { get; set; }
        public string? CreatedById { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Reminder and audience rows link back through their CampaignId.
        /// </summary>
        public ICollection<CampaignReminder>? CampaignReminders { get; set; }
        public ICollection<CampaignAudience>? CampaignAudiences { get; set; }
    }
}
