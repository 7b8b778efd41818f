/*
 * A named reminder entry of a campaign, with a reminder id and date.
 */
namespace Models.Db.Campaigns
{
    public class CampaignReminder
    {
        public long Id { get; set; }
        public long CampaignId { get; set; }
        public string? Name { get; set; }
        public long ReminderId { get; set; }
        public DateTime ReminderDate { get; set; }
    }
}
