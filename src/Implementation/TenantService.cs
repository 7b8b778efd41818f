/*
 * Adds a tenant and returns its Id after the save, and updates a tenant's organization details.
 */
using AutoMapper;
using DataAccess;
using Infrastructure.Services.Contract;
using Models.Db.Users;
using Models.VM;
using Shared.Helper;


namespace Infrastructure.Services.Implementation
{
    public class TenantService : BaseService, ITenantService
    {
        public async Task<Guid> Add(Tenant model)
        {
            UnitOfWork.Tenant.Add(model);
            await UnitOfWork.SaveChangesAsync();

            return model.Id;
        }

        /// <summary>
        /// Throws when the tenant id is unknown. Otherwise it copies the name, address and contact
        /// fields from the view model, sets UpdatedAt to the current UTC time, and returns true
        /// when the save wrote a row.
        /// </summary>
        public async Task<bool> Update(Guid tenantId, OrganizationVM vm)
        {
            var model = UnitOfWork.Tenant.GetById(tenantId);
            if (model == null)
            {
                throw new Exception("Organization not found");
            }
            model.State = vm.State;
            model.Name = vm.Name;
            model.Address = vm.Address;
            model.UpdatedAt = DateTime.UtcNow;
            model.City = vm.City;
            model.Country = vm.Country;
            model.Phone = vm.Phone;
            model.ZipCode = vm.ZipCode;
            UnitOfWork.Tenant.Update(model);
            return await UnitOfWork.SaveChangesAsync() > 0;
        }
    }
}
