/*
 * Carries the input for creating a campaign: its workspace, type and category, the email and SMS
 * senders and templates, an optional workflow, start and end times, draft flag, audience and
 * reminders.
 */
using Shared.Constant.Enums;

namespace Models.VM
{
    public class CampaignVM
    {
        public long WorkspaceId { get; set; }
        public string Name { get; set; } = string.Empty;
        public int CampaignTypeId { get; set; }
        public int CampaignsCategoryId { get; set; }
        public long? EmailConfigId { get; set; }
        public long? SMSConfigId { get; set; }
        public long? EmailTemplateId { get; set; }
        public long? SMSTemplateId { get; set; }
        public long? WorkFlowId { get; set; }
        public int PlatFormType { get; set; }
        public string? InitialNotes { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public bool IsDraft { get; set; }
        public AudienceType AudienceType { get; set; }
        /// <summary>
        /// Ids of the audience members; with AudienceType.Contact they are contact ids.
        /// </summary>
        public List<long> AudienceId { get; set; } = new();
        public List<CampaignReminderVM> CampaignReminder { get; set; } = new();
    }
}
