/*
 * Ties a campaign to one contact and optionally carries a group id.
 */
using Models.Db.Contacts;

namespace Models.Db.Campaigns
{
    public class CampaignAudience
    {
        public int Id { get; set; }
        public long CampaignId { get; set; }
        public long ContactId { get; set; }
        public Contact? Contact { get; set; }
        public long? GroupId { get; set; }
    }
}
