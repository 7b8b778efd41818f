/*
 * Manages per-tenant messaging configurations, where an integer type picks whether the
 * configuration text is stored as Email or as SMS. Every read and write is scoped to the tenant id
 * and usually the type, and goes through the shared UnitOfWork repository, with each change
 * committed by SaveChangesAsync. Deletion only sets a flag, and the Active flag is toggled
 * separately. Add and Update do not call CheckDuplicate themselves, so name uniqueness holds only
 * when callers run it before them.
 */
using AutoMapper;
using Infrastructure.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.Db.Config;
using Models.Dto;
using Models.Dto.Configuration;
using Models.VM;
using Shared.Constant.Enums;

namespace Infrastructure.Services.Implementation
{
    public class ConfigurationService : BaseService, IConfigurationService
    {
        /// <summary>
        /// Feeds a drop-down: only Active rows of the tenant and type, projected to id and name
        /// pairs.
        /// </summary>
        public List<LookupDto> GetAllDDL(Guid tenantId, int type)
        {
            return UnitOfWork.Configuration
                .GetQueryable(x => x.TenantId.Equals(tenantId) &&
                                   x.Type == type &&
                                   x.Active)
                .Select(x => new LookupDto { Id = x.Id, Name = x.Name }).ToList();
        }
        /// <summary>
        /// Unlike GetAllDDL, this does not filter on Active, so inactive rows appear too; paging
        /// and date formatting are left to the repository.
        /// </summary>
        public async Task<SearchPage> GetAll(Guid tenantId, int type, SearchPage search, string timezone, string dateFormat)
        {
            var data = await UnitOfWork.Configuration.GetAllByDataTableFormatAsync<ConfigurationDto>(
                                                  request: search,
                                                  selectExpression: null,
                                                  whereExpression: x => x.TenantId.Equals(tenantId) && x.Type == type,
                                                  includes: null,
                                                  takeColumns: new string[] { },
                                                  timezone,
                                                  dateFormat);
            return data;
        }
        public async Task<long> Add(Guid tenantId, ConfigurationVM vm)
        {
            Configuration model = new()
            {
                Name = vm.FullName,
                TenantId = tenantId,
                Type = vm.Type,
                Status = ItemStatus.Created,
                Active = true
            };

            // Any type other than Email falls to the SMS branch, so the config lands in exactly
            // one of the two columns.
            if (vm.Type == (int)ConfigurationType.Email)
            {
                model.Email = vm.Config;
            }
            else
            {
                model.SMS = vm.Config;
            }

            UnitOfWork.Configuration.Add(model);

            await UnitOfWork.SaveChangesAsync();

            // Read after the save so the key generated by the database is set on the entity.
            return model.Id;

        }
        public async Task<bool> Update(Guid tenantId, long id, ConfigurationVM vm)
        {
            // Matching on vm.Type as well means an update can never move a row to another type; a
            // mismatched type is reported as not found.
            var model = await UnitOfWork.Configuration.GetAsync(x => x.TenantId.Equals(tenantId) &&
                                                     x.Id == id &&
                                                     x.Type == vm.Type);

            if (model == null)
            {
                // Casting to the enum names the type in the message; an undefined value such as 9
                // prints as "9 Configuration not found".
                throw new Exception($"{(ConfigurationType)vm.Type} Configuration not found");
            }

            if (vm.Type == (int)ConfigurationType.Email)
            {
                model.Email = vm.Config;
            }
            else
            {
                model.SMS = vm.Config;
            }

            // Only the name and the type's config column change; Status, Active and the other
            // column keep their stored values.
            model.Name = vm.FullName;

            UnitOfWork.Configuration.Update(model);

            // Returns true when at least one row was written.
            return await UnitOfWork.SaveChangesAsync() > 0;
        }
        public async Task<bool> Delete(Guid tenantId, long id, int type)
        {
            var model = await UnitOfWork.Configuration.GetAsync(x =>
                                                                x.TenantId.Equals(tenantId) &&
                                                                x.Type == type &&
                                                                x.Id == id);

            if (model == null)
            {
                throw new Exception($"{(ConfigurationType)type} Configuration not found");
            }

            // Soft delete: the row stays and only the flag changes; deleted rows are hidden from
            // every query, CheckDuplicate included, so the name can be used again.
            model.IsDeleted = true;

            UnitOfWork.Configuration.Update(model);

            return await UnitOfWork.SaveChangesAsync() > 0;
        }
        /// <summary>
        /// Ids not found for this tenant and type are skipped; the call throws only when none of
        /// them match.
        /// </summary>
        public async Task<bool> DeleteBulk(Guid tenantId, long[] ids, int type)
        {
            var model = await UnitOfWork.Configuration.GetAllAsync(x =>
                                                                                    x.TenantId.Equals(tenantId) &&
                                                                                    x.Type == type &&
                                                                                    ids.Contains(x.Id)
                                                                    );
            if (model != null && !model.Any())
            {
                throw new Exception($"{(ConfigurationType)type} Configuration not found");
            }

            // All flagged rows are saved together by the single SaveChangesAsync below.
            foreach (var item in model)
            {
                item.IsDeleted = true;

                UnitOfWork.Configuration.Update(item);
            }

            return await UnitOfWork.SaveChangesAsync() > 0;
        }
        /// <summary>
        /// Passing false hides the row from GetAllDDL, though GetAll still lists it.
        /// </summary>
        public async Task<bool> MarkActive(Guid tenantId, long id, int type, bool isActive)
        {
            var model = await UnitOfWork.Configuration.GetAsync(x =>
                                                                x.TenantId.Equals(tenantId) &&
                                                                x.Type == type &&
                                                                x.Id == id);

            if (model == null)
            {
                throw new Exception($"{(ConfigurationType)type} Configuration not found");
            }

            model.Active = isActive;

            UnitOfWork.Configuration.Update(model);

            return await UnitOfWork.SaveChangesAsync() > 0;
        }
        /// <summary>
        /// Throws when another row of the same tenant and type already has this name, compared
        /// case-insensitively.
        /// </summary>
        public void CheckDuplicate(Guid tenantId, string config, int type, long? id = null)
        {
            var query = UnitOfWork.Configuration
                             .GetQueryable(x => x.TenantId.Equals(tenantId) &&
                                                x.Name.ToLower().Equals(config.ToLower()) &&
                                                x.Type == type);
            // When editing, the row's own id is excluded: renaming row 7 from "Alerts" to "ALERTS"
            // finds only row 7, which is filtered out, so it passes.
            if (id is not null)
            {
                query = query.Where(x => x.Id != id);
            }

            // The Active flag is not checked, so an inactive row with the same name still blocks
            // the name.
            if (query.Any())
            {
                throw new Exception($"{(ConfigurationType)type} configuration already exist");
            }
        }
    }
}
