/*
 * Contract for tenant roles: lookup, listing, existence checks, add, update, bulk delete, and
 * resolving a user's roles with their access.
 */
using Microsoft.AspNetCore.Identity;
using Models;
using Models.Db.Roles;
using Models.Db.Users;
using Models.Dto.Roles;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface IRoleService
    {
        /// <summary>
        /// GetById and GetByName take no tenant id, unlike the other role methods.
        /// </summary>
        Task<UserRoles> GetById(string id);
        Task<UserRoles> GetByName(string name);
        Task<List<RoleNameDto>> GetAll(Guid tenantId);
        /// <summary>
        /// Synchronous existence check by role name within a tenant.
        /// </summary>
        bool IsExist(string roleName, Guid tenantId);
        Task<bool> AddRole(RoleVM vm,Guid tenantId,string createById);
        Task<bool> UpdateRole(string id, RoleVM vm, Guid tenantId);
        /// <summary>
        /// Deletes several roles at once, passed as a string id array.
        /// </summary>
        Task<bool> DeleteRole(string[] id, Guid tenantId);
        Task<RolesWithDisplayNameDto> GetRoleNameById(string id, Guid tenantId);
        Task<SearchPage> GetAll(Guid tenantId, SearchPage search, string timezone, string dateFormat);
        /// <summary>
        /// Takes the ApplicationUser object itself rather than its id.
        /// </summary>
        Task<List<RoleDto>> GetUserRolesAndAccess(Guid tenantId, ApplicationUser user);
    }
}
