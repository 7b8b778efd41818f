/*
 * Reads application users: one user with its Tenant loaded, all users of a tenant, or only their
 * ids. It also stores the workspace a user last made active.
 */
using DataAccess;
using Infrastructure.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models.Db.Users;

namespace Infrastructure.Services.Implementation
{
    public class UserService : BaseService, IUserService
    {
        public ApplicationUser GetUser(string userId)
        {
            // Returns null when no user has this id.
            var model = UnitOfWork.ApplicationUsers.Include(x => x.Id.Equals(userId), x => x.Tenant).FirstOrDefault();
            return model;
        }

        public async Task<IEnumerable<ApplicationUser>> GetAllTenantUsers(Guid tenantId)
        {
            var model = await UnitOfWork.ApplicationUsers.GetAllAsync(x => x.TenantId.Equals(tenantId));
            return model;
        }

        /// <summary>
        /// Returns the query without running it, so the database is queried each time the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<string> GetAllTenantUsersIds(Guid tenantId)
        {
            var model = UnitOfWork.ApplicationUsers.GetQueryable(x => x.TenantId.Equals(tenantId));
            return model.Select(x => x.Id);
        }

        /// <summary>
        /// Throws when the user does not exist. Otherwise it sets ActiveWorkspace and returns true
        /// when the save wrote a row.
        /// </summary>
        public async Task<bool> UpdateActiveWorkspace(string userId, long workspaceId)
        {
            var model = await UnitOfWork.ApplicationUsers.GetAsync(x => x.Id.Equals(userId));
            if (model == null)
            {
                throw new Exception("User not found");
            }

            model.ActiveWorkspace = workspaceId;
            UnitOfWork.ApplicationUsers.Update(model);
            return await UnitOfWork.SaveChangesAsync() > 0;
        }
    }
}
