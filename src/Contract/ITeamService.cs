/*
 * Contract for listing a tenant's users. The paged overload receives UserManager and RoleManager
 * as arguments, along with the caller's timezone and date format.
 */
using Microsoft.AspNetCore.Identity;
using Models;
using Models.Db.Roles;
using Models.Db.Users;
using Models.Dto.Users;

namespace Infrastructure.Services.Contract
{
    public interface ITeamService
    {
        Task<IEnumerable<UserDto>> GetAll(Guid tenantId, string userId);
        Task<SearchPage> GetAll(Guid tenantId, string userId, UserManager<ApplicationUser> userManager, RoleManager<UserRoles> roleManager, SearchPage search, string timezone, string dateFormat); 
    }
}
