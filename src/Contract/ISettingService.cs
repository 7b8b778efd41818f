/*
 * Contract for reading and updating user settings, supplying default values, and returning a
 * tenant's timezone as SettingsDto.
 */
using Models.Dto;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface ISettingService
    {
        SettingsVM GetDefaultValues();
        Task<SettingsDto> Get(string userId);
        Task<bool> Update(string userId, SettingsVM vm);
        Task<SettingsDto> GetTenantTimezone(Guid tenantId);
    }
}
