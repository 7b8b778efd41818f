/*
 * Checks CampaignService end to end against a TestDb, with every test starting from the same
 * fixture built by Setup: three tenant contacts in two groups, claimed-campaign rows, two
 * categories and two campaigns. Listings come back through List, which casts the page's Data to
 * campaign rows. Stored state is read through Dump, which uses a fresh context and
 * IgnoreQueryFilters, so soft-deleted campaigns still appear. Expected values are compact joined
 * strings, so a change in ordering, spacing or null handling shows up as a string mismatch.
 */
using Infrastructure.Services.Implementation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Models;
using Models.Dto.Campaigns;
using Models.VM;
using Shared.Constant;
using Shared.Constant.Enums;
using Xunit;
using static Shared.Constant.Enums.AudienceType;

namespace BackEnd.Tests
{
    public class CampaignServiceTests
    {
        /// <summary>
        /// One tenant id for every test in the class; each test builds its own TestDb, so rows from
        /// one test never meet another.
        /// </summary>
        private static readonly Guid T = Guid.NewGuid();

        [Fact]
        public async Task AddedCampaigns_AreListedWithCategoryAndReservations()
        {
            using var db = new TestDb();
            var s = await Setup(db);

            var rows = await List(s, new());

            // Campaign 2 is listed before campaign 1. The prompt name is appended with no
            // separator, so this string also proves it is empty when no prompt is set.
            Assert.Equal("2 Winter 3, 1 Spring 2", string.Join(", ", rows.Select(x => $"{x.Id} {x.Category} {x.TotalReservation}{x.AiPromptName}")));
        }

        [Fact]
        public async Task AddCampaign_BuildsAudienceByTypeAndStoresReminders()
        {
            using var db = new TestDb();
            await Setup(db);

            // Campaign 1 is a draft, so it is stored inactive. Its groups 1 and 2 expand into
            // their member contacts (1 and 2 with group 1, 3 with group 2), and "2030-05-01 09:30"
            // is parsed into reminder 7. Campaign 2 keeps only tenant contacts 1 and 3, with no
            // group; contacts 4 and 999 are dropped.
            Assert.Equal("Draft False 1:1,2:1,3:2 7@2030-05-01T09:30:00 | Scheduled True 1:,3: ", Dump(db));
        }

        [Fact]
        public async Task UpdateStatusAndDelete_FollowTheCampaignsState()
        {
            using var db = new TestDb();
            var s = await Setup(db);
            // Contact 4 belongs to another tenant, so only contact 2 is expected to survive into
            // campaign 1's audience.
            var vm = Vm(Contact, 2, 4);
            (vm.Name, vm.IsDraft, vm.CampaignReminder) = ("New", true, [new() { Id = 8, Value = "2031-01-01" }]);
            await s.UpdateCampaign(T, 1, vm);
            (vm.AudienceId, vm.CampaignReminder) = ([], []);
            // The second update sends empty audience and reminder lists. The final Dump still
            // shows contact 2 and reminder 8, so empty lists leave the stored ones in place.
            await s.UpdateCampaign(T, 1, vm);
            // Deactivating campaign 2 stores it as Cancel. The later ChangeStatus to Live leaves
            // it Cancel, while draft campaign 1 becomes Live and active.
            await s.MarkActive(T, 1, 2, false);
            await s.ChangeStatus(T, 1, CampaignStatus.Live);
            await s.ChangeStatus(T, 2, CampaignStatus.Live);

            // The date-only reminder "2031-01-01" is stored as midnight.
            Assert.Equal("Live True 2: 8@2031-01-01T00:00:00 | Cancel False 1:,3: ", Dump(db));
            Assert.Equal("New", (await s.GetCampaignById(1)).Name);
            Assert.Equal("You cannot modify a live campaign", (await Assert.ThrowsAsync<Exception>(() => s.UpdateCampaign(T, 1, vm))).Message);
            // Delete keeps the row but sets it to Deleted, inactive, with its audience and
            // reminders removed; that is why two spaces follow "False".
            await s.DeleteCampaign(T, 1, [1]);
            Assert.Equal("Deleted False   | Cancel False 1:,3: ", Dump(db));
            // A deleted campaign is no longer found, so a second delete fails.
            Assert.Equal("Campaign not found", (await Assert.ThrowsAsync<Exception>(() => s.DeleteCampaign(T, 1, [1]))).Message);
        }

        [Fact]
        public async Task GetAllCampaign_FiltersAndNamesTheAiPrompt()
        {
            using var db = new TestDb();
            var s = await Setup(db);
            // The prompt id is written straight to the entity, because the view model set in Setup
            // carries none.
            db.UnitOfWork.Campaign.GetById(2)!.AIPromptId = 42;
            await db.UnitOfWork.SaveChangesAsync();
            // GlobalConstant.AIPrompts is a shared static list. The entry is removed right after
            // listing so that no other test sees it, and the name is looked up from that list when
            // the listing is built.
            GlobalConstant.AIPrompts.Add(new() { Id = 42, Name = "Ask" });
            var rows = await List(s, new());
            GlobalConstant.AIPrompts.RemoveAll(x => x.Id == 42);

            Assert.Equal(("Ask", null), (rows[0].AiPromptName, rows[1].AiPromptName));
            // Inactive-only returns the draft, campaign 1. "WINT" matches campaign 2 regardless of
            // case. Category 1 holds only campaign 1, and type 2 only campaign 2.
            foreach (var (search, id) in new[] { (new CampaignSearchPage { Active = false }, 1L), (new() { SearchTerm = "WINT" }, 2), (new() { CampaignsCategoryId = [1] }, 1), (new() { CampaignTypeId = [2] }, 2) })
            {
                Assert.Equal(id, Assert.Single(await List(s, search)).Id);
            }
        }

        [Fact]
        public async Task Categories_AreManagedListedAndSoftDeleted()
        {
            using var db = new TestDb();
            var s = await Setup(db);
            // A third campaign with no name, in category 1, raising Spring's usage to 2.
            await s.AddCampaign(T, "u", Vm(Contact));
            await s.UpdateCategory(T, 1, 2, new() { Name = "Gamma" });
            await s.MakeActiveCategory(T, 1, 2, false);
            // Passing id 1 excludes Spring's own row, so its own name is not a duplicate; without
            // the id the same call throws.
            s.CheckDuplicateCategory(T, 1, "Spring", 1);
            Assert.Equal("Category already exist", Assert.Throws<Exception>(() => s.CheckDuplicateCategory(T, 1, "Spring")).Message);

            // GetAllCategory is asked for Asia/Kolkata, a fixed UTC+5:30 (330 minutes) with no
            // daylight saving, and the same "s" format, so the expected text is built the same
            // way.
            var at = db.NewContext().CampaignsCategory.ToDictionary(x => x.Id, x => x.CreatedAt.AddMinutes(330).ToString("s"));
            // Gamma is used by campaign 2 and is inactive; Spring is used by campaigns 1 and 3.
            Assert.Equal($"2 Gamma 1 False {at[2]}, 1 Spring 2 True {at[1]}", await Categories(s, new()));
            // Status 2 keeps only inactive categories.
            Assert.StartsWith("2 ", await Categories(s, new() { Status = 2 }));
            Assert.StartsWith("1 ", await Categories(s, new() { SearchTerm = "SPR" }));
            await s.DeleteCategory(T, 1, [1]);
            Assert.Equal(2, Assert.Single(await s.GetAllCategoryDDL(T, 1)).Id);
            // Campaigns in the deleted category 1 are still listed, but with an empty category
            // name.
            Assert.Equal("3 , 2 Gamma, 1 ", string.Join(", ", (await List(s, new())).Select(x => $"{x.Id} {x.Category}")));
        }

        private static async Task<CampaignService> Setup(TestDb db)
        {
            // Contacts 1-3 (group 1: 1 and 2, group 2: 3), categories 1-2; campaign 1: draft for groups 1-2, campaign 2: contacts.
            // Contact 4 and its group 3 belong to another tenant: asked for, never attached.
            db.UnitOfWork.Contact.AddRange([new() { TenantId = T }, new() { TenantId = T }, new() { TenantId = T }, new()]);
            db.UnitOfWork.ContactGroup.AddRange([new() { TenantId = T }, new() { TenantId = T }, new()]);
            db.UnitOfWork.GroupContactDetail.AddRange([new() { ContactGroupId = 1, ContactId = 1 }, new() { ContactGroupId = 1, ContactId = 2 }, new() { ContactGroupId = 2, ContactId = 3 }, new() { ContactGroupId = 3, ContactId = 4 }]);
            db.UnitOfWork.ClaimedCampaign.AddRange([new() { ContactId = 1, GroupId = 1 }, new() { ContactId = 3, GroupId = 2 }, new() { ContactId = 3, GroupId = 1 }, new() { ContactId = 2 }]);
            await db.UnitOfWork.SaveChangesAsync();
            // The service shares the test's unit of work, so entities it saves can be read back
            // through db.UnitOfWork or a new context.
            var s = new CampaignService(Options.Create(new AppSettingsDto())) { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            await s.AddCategory(T, 1, new() { Name = "Spring" }, "u");
            await s.AddCategory(T, 1, new() { Name = "Winter" }, "u");
            var vm = Vm(Group, 1, 2, 3);
            (vm.IsDraft, vm.CampaignReminder) = (true, [new() { Id = 7, Value = "2030-05-01 09:30" }]);
            await s.AddCampaign(T, "u", vm);
            vm = Vm(Contact, 1, 3, 4, 999);
            (vm.Name, vm.CampaignTypeId, vm.CampaignsCategoryId) = ("Winter", 2, 2);
            await s.AddCampaign(T, "u", vm);
            return s;
        }

        /// <summary>
        /// Every campaign built here is in workspace 1, type 1 and category 1 unless a test
        /// overrides these.
        /// </summary>
        private static CampaignVM Vm(AudienceType type, params long[] ids) => new() { WorkspaceId = 1, CampaignTypeId = 1, CampaignsCategoryId = 1, AudienceType = type, AudienceId = [.. ids] };

        /// <summary>
        /// GetAllCampaign returns Data untyped; the cast throws InvalidCastException if it holds
        /// anything other than this list type.
        /// </summary>
        private static async Task<List<CampaignDetailDto>> List(CampaignService s, CampaignSearchPage p) => (List<CampaignDetailDto>)(await s.GetAllCampaign(T, 1, p, "UTC", "d")).Data!;

        private static async Task<string> Categories(CampaignService s, SearchPage p) => string.Join(", ", ((List<CampaignCategoryDto>)(await s.GetAllCategory(T, 1, p, "Asia/Kolkata", "s")).Data!).Select(x => $"{x.Id} {x.Name} {x.Usage} {x.Active} {x.CreatedAt}"));

        // Every stored campaign: status, active, audience (contact:group), reminders (id@date).
        private static string Dump(TestDb db) => string.Join(" | ", db.NewContext().Campaign.IgnoreQueryFilters().Include(x => x.CampaignAudiences).Include(x => x.CampaignReminders).OrderBy(x => x.Id).AsEnumerable()
            .Select(x => $"{x.Status} {x.IsActive} {string.Join(",", x.CampaignAudiences!.OrderBy(a => a.ContactId).Select(a => $"{a.ContactId}:{a.GroupId}"))} {string.Join(",", x.CampaignReminders!.Select(r => $"{r.ReminderId}@{r.ReminderDate:s}"))}"));
    }
}
