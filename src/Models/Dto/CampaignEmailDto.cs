/*
 * One subject and optional PlanHtml body addressed to a list of receivers.
 */
namespace Models.Dto
{
    public class CampaignEmailDto
    {
        public List<string> ReceiverEmails { get; set; } = new();
        public string Subject { get; set; } = string.Empty;
        public string? PlanHtml { get; set; }
    }
}
