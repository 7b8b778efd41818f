/*
 * Carries the same members as CampaignReminder, which MappingProfile maps here by name.
 */
namespace Models.Dto.Campaign
{
    public class CampaignReminderDto
    {
        public long Id { get; set; }
        public long CampaignId { get; set; }
        public string? Name { get; set; }
        public long ReminderId { get; set; }
        public DateTime ReminderDate { get; set; }
    }
}
