/*
 * Contract for setting a user's active workspace and for reading users, either one by id or all of
 * a tenant's users.
 */
using Models.Db.Users;

namespace Infrastructure.Services.Contract
{
    public interface IUserService
    {
        Task<bool> UpdateActiveWorkspace(string userId, long workspaceId);
        /// <summary>
        /// Synchronous, and returns only user ids rather than user objects.
        /// </summary>
        IEnumerable<string> GetAllTenantUsersIds(Guid tenantId);
        Task<IEnumerable<ApplicationUser>> GetAllTenantUsers(Guid tenantId);
        ApplicationUser GetUser(string userId);        
    }
}
