/*
 * Tests TeamService listing of a tenant's users, covering search terms, status filtering, sorting,
 * paging and local-time formatting, and UserService lookups kept to one tenant. Seed builds a
 * TestDb and wires Identity's user and role managers onto the same context. It creates two roles
 * and five users across two tenants, then returns them in a Team record. Team.Search calls GetAll
 * as Cal with the Dubai time zone and the "s" format, and Cal is absent from every result these
 * tests expect.
 */
using DataAccess;
using Infrastructure.Services.Implementation;
using Infrastructure.Services.UnitOfWorks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.Db.Roles;
using Models.Db.Users;
using Models.Dto.Users;
using static Shared.Constant.Enums.UserStatus;
using Xunit;

namespace BackEnd.Tests
{
    public class TeamServiceTests
    {
        /// <summary>
        /// Holds the seeded database and the Identity managers built on it, and disposing it
        /// disposes the TestDb. Service builds a new TeamService over the shared UnitOfWork on
        /// every access.
        /// </summary>
        private record Team(TestDb Db, UserManager<ApplicationUser> Users, RoleManager<UserRoles> Roles, Guid TenantId, Dictionary<string, ApplicationUser> People) : IDisposable
        {
            public void Dispose() => Db.Dispose();

            public TeamService Service => new() { UnitOfWork = Db.UnitOfWork, Mapper = TestDb.Mapper };

            public async Task<(SearchPage, List<TeamDto>)> Search(SearchPage search)
            {
                var page = await Service.GetAll(TenantId, People["Cal"].Id, Users, Roles, search, "Asia/Dubai", "s");
                return (page, (List<TeamDto>)page.Data!);
            }
        }

        // Newest first: Bob, Ann, Cy. Oz is of another tenant.
        private static async Task<Team> Seed()
        {
            var db = new TestDb();
            // AddSingleton(db.Db) makes the Identity EF stores use the test's own context, so
            // users and roles created through the managers land in the database the services read.
            var sp = new ServiceCollection().AddLogging().AddSingleton(db.Db).AddIdentityCore<ApplicationUser>()
                .AddRoles<UserRoles>().AddEntityFrameworkStores<ApplicationDbContext>().Services.BuildServiceProvider();
            var users = sp.GetRequiredService<UserManager<ApplicationUser>>();
            var roles = sp.GetRequiredService<RoleManager<UserRoles>>();
            var tenants = new TenantService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            var tenantId = await tenants.Add(new Tenant { Name = "Shop" });
            foreach (var (name, display) in new[] { ("lead", "Team Lead"), ("staff", "Staff") })
            {
                // Each role's Id equals its name, so RoleAccess rows and assertions can refer to
                // roles as "lead" and "staff".
                await roles.CreateAsync(new UserRoles { Id = name, Name = name, TenantId = tenantId, DisplayName = display });
            }
            var people = new Dictionary<string, ApplicationUser>();
            foreach (var (first, last, status, tenant, inRoles) in new[]
            {
                ("Cal", "Caller", Active, tenantId, "lead"),
                ("Oz", "Ann", Active, await tenants.Add(new Tenant()), "lead"),
                ("Cy", "Dunn", Active, tenantId, "staff"),
                ("Ann", "Lee", Active, tenantId, "staff,lead"),
                ("Bob", "Hanna", Inactive, tenantId, "staff"),
            })
            {
                var user = new ApplicationUser { UserName = first, FirstName = first, LastName = last, Email = $"{last}@{first}.com", Status = status, TenantId = tenant };
                await users.CreateAsync(user);
                await users.AddToRolesAsync(user, inRoles.Split(','));
                people[first] = user;
            }
            return new Team(db, users, roles, tenantId, people);
        }

        [Fact]
        public async Task GetAll_FindsByRoleWithoutCaller()
        {
            using var team = await Seed();
            using (var other = team.Db.NewContext())
            {
                // Written through a separate context: two lead accesses and one staff access, so
                // the row's RoleAccesses should hold exactly the two lead entries.
                other.RoleAccess.AddRange(new RoleAccess { RoleId = "lead" }, new RoleAccess { RoleId = "lead" }, new RoleAccess { RoleId = "staff" });
                other.SaveChanges();
            }

            var (_, rows) = await team.Search(new SearchPage { FilterBy = 3, SearchTerm = "LEAD" });

            // Cal also holds lead but is the caller, and Oz belongs to another tenant, which
            // leaves Ann as the only match.
            var row = Assert.Single(rows);
            Assert.Equal(("Ann", "Team Lead", "lead"), (row.FirstName, row.Roles!.Name, row.Roles.Id));
            Assert.Equal(["lead", "lead"], row.Roles.RoleAccesses.Select(x => x.RoleId));
            Assert.Equal(team.People["Ann"].CreatedAt.AddHours(4).ToString("s"), row.CreatedAt);
        }

        [Theory]
        [InlineData(1, "ANN", 0, null, null, "Bob,Ann")]
        [InlineData(2, "N@", 0, null, null, "Cy")]
        [InlineData(3, "none", 0, null, null, "")]
        [InlineData(0, null, 2, null, null, "Bob")]
        [InlineData(0, null, 0, "name", "asc", "Ann,Bob,Cy")]
        [InlineData(0, null, 0, "name", "desc", "Cy,Bob,Ann")]
        public async Task GetAll_FiltersAndSorts(int by, string? term, int status, string? key, string? sort, string expected)
        {
            using var team = await Seed();

            var (_, rows) = await team.Search(new SearchPage { FilterBy = by, SearchTerm = term, Status = status, SortKey = key, Sort = sort });

            Assert.Equal(expected, string.Join(",", rows.Select(x => x.FirstName)));
        }

        [Fact]
        public async Task GetAll_PagesAndHidesStaff()
        {
            using var team = await Seed();

            var (first, rows) = await team.Search(new SearchPage { PageSize = 2 });
            // Bob holds only staff and shows no role name, while Ann, who holds staff and lead,
            // shows Team Lead. Three visible users at two per page give two pages.
            Assert.Equal("Bob:,Ann:Team Lead", string.Join(",", rows.Select(x => $"{x.FirstName}:{x.Roles?.Name}")));
            Assert.Equal((3, 2, true), (first.TotalCount, first.TotalPages, first.HasNext));

            var (next, last) = await team.Search(new SearchPage { PageSize = 2, CurrentPage = 2 });
            Assert.Equal(("Cy", false), (Assert.Single(last).FirstName, next.HasNext));
        }

        [Fact]
        public async Task Users_KeepToTenantAndRefuseUnknown()
        {
            using var team = await Seed();
            var service = new UserService { UnitOfWork = new UnitOfWork(team.Db.NewContext()), Mapper = TestDb.Mapper };
            var p = team.People;
            // Includes Cal, Cy, Ann and Bob but not Oz.
            var ours = p.Values.Where(x => x.TenantId == team.TenantId).Select(x => x.Id).Order().ToList();

            Assert.Equal("Shop", service.GetUser(p["Cal"].Id).Tenant!.Name);
            Assert.Null(service.GetUser("x"));
            Assert.Equal(ours, service.GetAllTenantUsersIds(team.TenantId).Order());
            Assert.Equal(ours, (await service.GetAllTenantUsers(team.TenantId)).Select(x => x.Id).Order());
            // This overload leaves out the caller Cal and the inactive Bob.
            Assert.Equal(["Ann", "Cy"], (await team.Service.GetAll(team.TenantId, p["Cal"].Id)).Select(x => x.FirstName).Order());

            Assert.True(await service.UpdateActiveWorkspace(p["Ann"].Id, 7));
            // Read through a fresh context so the check sees the saved value, not the service's
            // tracked entity.
            Assert.Equal(7, team.Db.NewContext().Users.Find(p["Ann"].Id)!.ActiveWorkspace);
            Assert.Equal("User not found", (await Assert.ThrowsAsync<Exception>(() => service.UpdateActiveWorkspace("x", 7))).Message);
        }
    }
}
