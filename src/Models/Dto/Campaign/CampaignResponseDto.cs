/*
 * Identifies a reply within a campaign: tenant, workspace, campaign, workflow, current and
 * previous node ids, reply type and the audience's email or phone.
 */
namespace Models.Dto.Campaign
{
    public class CampaignResponseDto
    {
        public Guid TenantId { get; set; }
        public long WorkspaceId { get; set; }
        public long CampaignId { get; set; }
        public long WorkFlowId { get; set; }
        public long NodeId { get; set; }
        public long PreviousNodeId { get; set; }
        public int ReplyType { get; set; }
        public string? AudienceEmail { get; set; }
        public string? AudiencePhone { get; set; }
    }
}
