/*
 * Contract for sending regular and automated campaign reminders, handling feedback identified by a
 * token, and keeping the background job ids tied to campaign reminders, with campaign lookups
 * scoped by tenant id.
 */
using Models.Db.Campaigns;
using Models.Dto.Campaign;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface ICampaignAutomatedService
    {
        CampaignLiveDto SendRegularCampaignReminder(Guid tenantId, long campaignId);
        /// <summary>
        /// Returns a list, unlike the regular reminder, which returns a single CampaignLiveDto.
        /// </summary>
        List<CampaignAutomatedLiveDto> SendAutomatedCampaignReminder(Guid tenantId, long campaignId);
        CampaignAutomatedLiveDto Feedback(string token);
        Campaign GetCompaignById(Guid tenantId, long campaignId);
        Task<List<CampaignReminderBackgroundJob>> GetAllCampaignReminderJobIds(CampaignResponseDto dto);
        Task AddBackgroundJobData(List<CampaignReminderBackgroundJob> model);
        Task DeleteCampaignReminderJobIds(long[] ids);
    }
}
