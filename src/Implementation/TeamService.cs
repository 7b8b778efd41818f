/*
 * Lists a tenant's other users for a team view. One overload returns the active users mapped to
 * UserDto. The other builds a query from status and search filters, orders and pages it, and fills
 * the paging fields on the given SearchPage. It then maps each user to TeamDto and adds a
 * converted creation time and one role. The SearchPage passed in is changed and returned.
 */
using Infrastructure.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.Db.Roles;
using Models.Db.Users;
using Models.Dto.Users;
using System.Linq.Dynamic.Core;
using Microsoft.AspNetCore.Identity;
using Shared.Helper;


namespace Infrastructure.Services.Implementation;

public class TeamService : BaseService, ITeamService
{
    #region [ GetAll ]
    public async Task<IEnumerable<UserDto>> GetAll(Guid tenantId, string userId)
    {
        // Keeps only Active users of the tenant and leaves out the caller by Id.
        var query = await UnitOfWork.ApplicationUsers.GetAllAsync(x => x.TenantId.Equals(tenantId) && !x.Id.Equals(userId) && x.Status == Shared.Constant.Enums.UserStatus.Active);
        return Mapper.Map<IEnumerable<UserDto>>(query);
    }
    #endregion

    #region [ GetAll ]
    public async Task<SearchPage> GetAll(Guid tenantId, string userId, UserManager<ApplicationUser> userManager, RoleManager<UserRoles> roleManager, SearchPage search, string timezone, string dateFormat)
    {
        // The caller is left out here; the status and search filters below are added onto this
        // query before it runs.
        var query = UnitOfWork.ApplicationUsers.GetQueryable(x => x.TenantId.Equals(tenantId) && !x.Id.Equals(userId));

        // A Status of 0 means no status filter; any other value is cast to UserStatus.
        if(search.Status != 0)
        {
            query = query.Where(x => x.Status == (Shared.Constant.Enums.UserStatus)search.Status);
        }

        if (!string.IsNullOrEmpty(search.SearchTerm))
        {
            // FilterBy 1 matches first or last name, 2 matches email and 3 matches role display
            // name; any other value applies no search filter.
            switch (search.FilterBy)
            {
                case 1:
                    query = query.Where(x => (x.FirstName != null && x.FirstName.ToLower().Contains(search.SearchTerm.ToLower())) || (x.LastName != null && x.LastName.ToLower().Contains(search.SearchTerm.ToLower())));
                    break;
                case 2:
                    query = query.Where(x => x.Email != null && x.Email.ToLower().Contains(search.SearchTerm.ToLower()));
                    break;
                case 3:

                    // Roles whose display name matches are found now, and their members are
                    // fetched one role at a time. Those user Ids then filter the query, so if no
                    // role matches, no user is returned.
                    var roles = UnitOfWork.UserRoles.GetQueryable(x => x.TenantId.Equals(tenantId) && x.DisplayName.ToLower().Contains(search.SearchTerm.ToLower())).Select(x => x.Name).ToList();

                    var userIds = new List<string>();

                    foreach (var role in roles)
                    {
                        var users = await userManager.GetUsersInRoleAsync(role);
                        if (users.Any())
                        {
                            userIds.AddRange(users.Select(x => x.Id).ToList());
                        }
                    }

                    query = query.Where(x => userIds.Contains(x.Id));

                    break;
            }
        }
        // The default order is newest first. A SortKey of "name" becomes "FirstName", and a key
        // with any character that is not a letter or digit keeps the default. Any Sort other than
        // "asc" sorts descending, so "email" with "desc" gives "Email descending".
        var orderString = "CreatedAt descending";
        if (search.Sort != null && search.SortKey != null)
        {
            var sortKey = GeneralHelper.CapitalizeFirstLetter(search.SortKey);
            if (sortKey.Equals("Name"))
            {
                sortKey = "FirstName";
            }
            if (sortKey.Length > 0 && sortKey.All(char.IsLetterOrDigit))
            {
                orderString = !search.Sort.Equals("asc") ? sortKey + " descending" : sortKey;
            }
        }

        // CurrentPage starts at 1, so page 3 with a PageSize of 10 skips 20 rows.
        var result = await query.OrderBy(orderString).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();

        // Counts the filtered query without paging.
        search.TotalCount = query.Count();
        // For example, 23 matches with a PageSize of 10 give 3 pages, and HasNext is true on pages
        // 1 and 2.
        search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
        search.HasNext = search.CurrentPage < search.TotalPages;
        search.HasPrevious = search.CurrentPage > 1;

        var userDto = Mapper.Map<List<TeamDto>>(result);

        // Each user's roles are looked up one by one. A role whose display name is "Staff" is
        // skipped, and if several other roles remain, the last one read is kept.
        foreach (var item in result)
        {
            var roles = await userManager.GetRolesAsync(item);
            var user = userDto.FirstOrDefault(x => x.Id.Equals(item.Id));
            user.CreatedAt = TimeZoneConverter.ConvertToTimezone(item.CreatedAt, timezone, dateFormat);

            foreach (var role in roles)
            {
                var appRole = await roleManager.FindByNameAsync(role);
                if(appRole != null)
                {
                    if (!appRole.DisplayName.Equals("Staff") && user != null)
                    {
                        user.Roles = new Models.Dto.Roles.RoleDto() { Name = appRole.DisplayName, Id = appRole.Id, RoleAccesses = Mapper.Map<Models.Dto.Roles.RoleAccessDto[]>(appRole.RoleAccesses) };
                    }
                }
            }
        }

        search.Data = userDto;
        return search;
    }
    #endregion
}
