/*
 * Links a campaign, workflow, node and workspace to one email address and an optional job id.
 */
namespace Models.Db.Campaigns
{
    public class CampaignReminderBackgroundJob
    {
        public long Id { get; set; }
        public long CampaignId { get; set; }
        public long WorkflowId { get; set; }
        public long NodeId { get; set; }
        public long WorkspaceId { get; set; }
        public string Email { get; set; } = string.Empty;
        public string? JobId { get; set; }
    }
}
