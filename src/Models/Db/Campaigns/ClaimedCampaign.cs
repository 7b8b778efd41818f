/*
 * A contact id with an optional group id.
 */
namespace Models.Db.Campaigns
{
    public class ClaimedCampaign
    {
        public long Id { get; set; }
        public long ContactId { get; set; }
        public long? GroupId { get; set; }
    }
}
