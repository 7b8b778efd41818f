using Models.Dto;

namespace Infrastructure.Services.Contract
{
    public interface IEmailService
    {
        Task SendEmailWithTemplate(EmailTemplateDataDto data);
        /// <summary>
        /// Returns void, so callers cannot await it or observe a result.
        /// </summary>
        void SendCampaignEmail(CampaignEmailDto data);
    }
}
