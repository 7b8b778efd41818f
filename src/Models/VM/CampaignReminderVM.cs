/*
 * A campaign reminder's id, display label and value, sent inside CampaignVM.
 */
namespace Models.VM
{
    public class CampaignReminderVM
    {
        public long Id { get; set; }
        public string? Label { get; set; }
        public string Value { get; set; } = string.Empty;
    }
}
