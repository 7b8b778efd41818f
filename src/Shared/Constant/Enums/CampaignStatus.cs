/*
 * Campaign states numbered from 1, running from Draft to Deleted.
 */
namespace Shared.Constant.Enums
{
    public enum CampaignStatus
    {
        Draft = 1,
        Scheduled,
        Live,
        Progress,
        Completed,
        Cancel,
        Deleted
    }
}
