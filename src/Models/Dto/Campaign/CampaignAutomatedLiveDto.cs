/*
 * One outgoing campaign message for a single recipient: address or phone, subject, email or SMS
 * body, sender, reminders and an optional response record.
 */
namespace Models.Dto.Campaign
{
    public class CampaignAutomatedLiveDto
    {
        public string? AudienceEmail { get; set; }
        public string? AudiencePhone { get; set; }
        public string? EmailSubject { get; set; }
        public string? EmailTemplate { get; set; }
        public string? SMSTemplate { get; set; }
        public string? SenderEmail { get; set; }
        public string? SenderPhone { get; set; }
        public CampaignReminderDto[] CampaignReminder { get; set; } = [];
        public CampaignResponseDto? CampaignResponse { get; set; }
    }
}
