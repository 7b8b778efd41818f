/*
 * Contract for a tenant's configuration entries. Every call carries an int type that selects which
 * kind of configuration is listed, checked or changed.
 */
using Models;
using Models.Dto;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface IConfigurationService
    {
        /// <summary>
        /// Synchronous, unlike the paged GetAll that returns a SearchPage.
        /// </summary>
        List<LookupDto> GetAllDDL(Guid tenantId, int type);
        Task<SearchPage> GetAll(Guid tenantId, int type, SearchPage search, string timeZone, string dateFormat);
        Task<long> Add(Guid tenantId, ConfigurationVM vm);
        Task<bool> Update(Guid tenantId, long id, ConfigurationVM vm);
        Task<bool> Delete(Guid tenantId, long id, int type);
        Task<bool> DeleteBulk(Guid tenantId, long[] ids, int type);
        Task<bool> MarkActive(Guid tenantId, long id, int type, bool isActive);
        /// <summary>
        /// Duplicate check by config text and type within a tenant; it returns void, and the
        /// optional id defaults to null.
        /// </summary>
        void CheckDuplicate(Guid tenantId, string config, int type, long? id = null);
    }
}
