/*
 * One campaign message for many recipients: lists of emails and phones share one subject, body,
 * sender and reminder set.
 */
namespace Models.Dto.Campaign
{
    public class CampaignLiveDto
    {
        public List<string?> AudienceEmails { get; set; } = new();
        public List<string?> AudiencePhone { get; set; } = new();
        public string? EmailSubject { get; set; }
        public string? EmailTemplate { get; set; }
        public string? SMSTemplate { get; set; }
        public string? SenderEmail { get; set; }
        public string? SenderPhone { get; set; }
        public CampaignReminderDto[] CampaignReminder { get; set; } = [];
    }
}
