using Models.Dto;

namespace Infrastructure.Services.Contract
{
    public interface IEmailService
    {
        Task SendEmailWithTemplate(EmailTemplateDataDto data);
        /// <summary>
        /// Returns void, so callers cannot await it; a failed send throws.
        /// </summary>
        void SendCampaignEmail(CampaignEmailDto data);
    }
}
