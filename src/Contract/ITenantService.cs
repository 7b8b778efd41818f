/*
 * Contract for creating a tenant, which returns its Guid, and updating it from an OrganizationVM.
 */
using Models.Db.Users;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface ITenantService
    {
        Task<Guid> Add(Tenant model);
        Task<bool> Update(Guid tenantId, OrganizationVM vm);
    }
}
