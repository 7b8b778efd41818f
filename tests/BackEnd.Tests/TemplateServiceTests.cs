/*
 * Tests TemplateService against a fresh TestDb per test. It covers adding and updating templates
 * with their feedback replies, listing with usage counts and time-zone formatting, and category
 * sorting, filtering, duplicate checks and soft deletes. It also covers the dropdown and by-id
 * queries. The helpers use one tenant T and workspace 1, and List asks for an ascending sort in
 * UTC. One test brings in CampaignService so that usage reflects campaigns pointing at a template.
 */
using Infrastructure.Services.Implementation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Models;
using Models.Dto.Templates;
using Models.VM;
using Xunit;

namespace BackEnd.Tests
{
    public class TemplateServiceTests
    {
        /// <summary>
        /// Static, so every test shares one tenant id; isolation comes from each test having its
        /// own in-memory database.
        /// </summary>
        private static readonly Guid T = Guid.NewGuid();

        private static TemplateService Svc(TestDb db)
        {
            return new TemplateService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
        }

        private static TemplateVM Vm(string name, int? category, int type, params TemplateFeedbackResponseDto[] replies)
        {
            return new TemplateVM { WorkspaceId = 1, Name = name, TemplateCategoryId = category, TemplateTypeId = type, TemplateResponses = replies };
        }

        /// <summary>
        /// Id defaults to 0 for replies not yet stored; updates pass the stored ids to change
        /// existing replies.
        /// </summary>
        private static TemplateFeedbackResponseDto R(string label, int type, long id = 0, bool active = true)
        {
            return new TemplateFeedbackResponseDto { Id = id, Label = label, ReplyType = type, Active = active };
        }

        private static async Task<int> Cat(TemplateService s, string name)
        {
            return (int)await s.AddTemplateCategory(T, new TemplateCategoryVM { Name = name, WorkspaceId = 1 });
        }

        private static async Task<List<TemplateDto>> List(TemplateService s, string? sortKey = null)
        {
            return (List<TemplateDto>)(await s.GetAllTemplate(T, 1, 1, new SearchPage { Sort = "asc", SortKey = sortKey }, "UTC", "yyyy")).Data!;
        }

        [Fact]
        public async Task Job_AddUpdateReplyAndList()
        {
            using var db = new TestDb();
            var s = Svc(db);
            var cat = await Cat(s, "Survey");
            var id = await s.AddTemplate(T, Vm("Ask", cat, 1, R("Yes", 1), R("No", 2)));

            var r = db.NewContext().TemplateFeedbackResponse.OrderBy(x => x.ReplyType).ToArray();
            // Both saved replies carry the new template's id and the tenant.
            Assert.All(r, x => Assert.Equal((id, T), (x.TemplateId, x.TenantId)));
            Assert.True(await s.UpdateTemplate(T, id, Vm("Ask 2", cat, 1, R("Sure", 1, r[0].Id), R("No", 2, r[1].Id, false))));
            // Repeating the identical update returns false.
            Assert.False(await s.UpdateTemplate(T, id, Vm("Ask 2", cat, 1, R("Sure", 1, r[0].Id), R("No", 2, r[1].Id, false))));

            var row = Assert.Single(await List(s));
            // The No reply was switched off in the update, so only Sure is listed.
            Assert.Equal(("Ask 2", "Sure"), (row.Name, Assert.Single(row.TemplateResponses).Label));
        }

        [Fact]
        public async Task Usage_AndCategoryCreatedAtInTimezone()
        {
            using var db = new TestDb();
            var s = Svc(db);
            var cat = await Cat(s, "Survey");
            var used = await s.AddTemplate(T, Vm("Used", cat, 1));
            await s.AddTemplate(T, Vm("Unused", cat, 1));
            var c = new CampaignService(Options.Create(new AppSettingsDto())) { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            var cc = (int)await c.AddCategory(T, 1, new CampaignCategoryVM { Name = "C" }, "u");
            var vm = new CampaignVM { WorkspaceId = 1, CampaignsCategoryId = cc, EmailTemplateId = used };
            await c.AddCampaign(T, "u", vm);
            await c.AddCampaign(T, "u", vm);

            // Two campaigns point at Used and none at Unused, giving usages 2 and 0.
            Assert.Equal(new[] { ("Unused", 0), ("Used", 2) }, (await List(s, "name")).Select(x => (x.Name, x.Usage)));
            var row = Assert.Single((List<TemplateCategoryDto>)(await s.GetAllTemplateCategory(T, 1, new SearchPage(), "Asia/Kolkata", "yyyy-MM-dd HH:mm")).Data!);
            // The category's CreatedAt, shifted by Kolkata's 5.5 hours and formatted with the
            // given pattern, must match the listed text.
            Assert.Equal((2, (await s.GetTemplateCategoryById(cat)).CreatedAt.AddHours(5.5).ToString("yyyy-MM-dd HH:mm")), (row.Usage, row.CreatedAt));
        }

        [Fact]
        public async Task Categories_SortFiltersDuplicatesSoftDelete()
        {
            using var db = new TestDb();
            var s = Svc(db);
            var b = await Cat(s, "Beta");
            var a = await Cat(s, "Alpha");
            Assert.True(await s.UpdateTemplateCategory(T, await Cat(s, "Gamma"), new TemplateCategoryVM { Name = "Chi", WorkspaceId = 1 }));
            // From here on only Beta is inactive, and Gamma has been renamed Chi.
            Assert.True(await s.MakeActiveCategory(T, 1, b, false));
            async Task<string> Names(string? key, string? term = null, int status = 0)
            {
                var page = new SearchPage { Sort = "asc", SortKey = key, SearchTerm = term, Status = status };
                return string.Join(",", ((List<TemplateCategoryDto>)(await s.GetAllTemplateCategory(T, 1, page, "UTC", "yyyy")).Data!).Select(x => x.Name));
            }

            Assert.Equal("Alpha,Beta,Chi", await Names("name"));
            // An unknown sort key falls back to newest first: Chi (created last, as Gamma), then
            // Alpha, then Beta.
            Assert.Equal("Chi,Alpha,Beta", await Names("nope"));
            // ALP matches Alpha regardless of case, and status 2 selects Beta, the one category
            // switched off.
            Assert.Equal("Alpha", await Names(null, "ALP", 1));
            Assert.Equal("Beta", await Names(null, null, 2));

            Assert.Equal("Category already exist", Assert.Throws<Exception>(() => s.CheckDuplicateCategory(T, 1, "Alpha")).Message);
            // Passing Alpha's own id lets its current name through without an exception.
            s.CheckDuplicateCategory(T, 1, "Alpha", a);
            Assert.True(await s.DeleteTemplateCategory(T, 1, [a]));
            Assert.Equal("Chi,Beta", await Names(null));
            // Chi and the inactive Beta remain after Alpha is deleted.
            Assert.Equal(2, (await s.GetAllTemplateCategoryDDL(T, 1)).Count);
        }

        [Fact]
        public async Task Templates_DdlLabelsByIdSoftDeleteNewReplies()
        {
            using var db = new TestDb();
            var s = Svc(db);
            var cat = await Cat(s, "S");
            var a = await s.AddTemplate(T, Vm("A", cat, 1, R("x", 1), R("y", 2), R("z", 3), R("w", 4, active: false)));
            var b = await s.AddTemplate(T, Vm("B", null, 1));
            Assert.True(await s.MarkTemplateActive(T, await s.AddTemplate(T, Vm("Off", cat, 1)), false));
            await s.AddTemplate(T, Vm("Sms", cat, 2));

            // Off is switched off and Sms has another type id, so category 0 yields A and B, and
            // the category filter leaves only A.
            Assert.Equal(2, s.GetAllTemplateDDL(T, 1, 1, 0).Count);
            Assert.Equal("A", Assert.Single(s.GetAllTemplateDDL(T, 1, 1, cat)).Name);
            var labels = Assert.Single(await s.GetAllTemplateWithReplyTypes(T, 1, 1, cat)).FeedbackResponses.Select(x => x.Label);
            // These labels differ from the stored x, y, z and w, so they are not taken from each
            // reply's Label.
            Assert.Equal("Thumbs Up,Thumbs Down,Smiley,Emoji", string.Join(",", labels));

            // The inactive reply w is left out of the three.
            Assert.Equal(3, s.GetTemplateById(a, T, 1, 1).TemplateResponses.Length);
            // Assert.Null passes only if all three lookups return null: the one with another
            // tenant, the one with another workspace and the one with the last argument changed.
            Assert.Null(s.GetTemplateById(a, Guid.NewGuid(), 1, 1) ?? s.GetTemplateById(a, T, 2, 1) ?? s.GetTemplateById(a, T, 1, 2));
            Assert.True(await s.UpdateTemplate(T, b, Vm("B", null, 1, R("Ok", 1, active: false))));
            // A new reply sent as inactive is stored as active.
            Assert.True(Assert.Single(s.GetTemplateById(b, T, 1, 1).TemplateResponses).Active);
            Assert.True(await s.DeleteTemplate(T, 1, [a]));
            Assert.Equal(new[] { "B", "Off" }, (await List(s, "name")).Select(x => x.Name));
            // The deleted template row is still stored, with IsActive false, and is read here with
            // query filters ignored.
            Assert.False(db.NewContext().Template.IgnoreQueryFilters().Single(x => x.Id == a).IsActive);
            // A second delete of the same id finds nothing and throws.
            Assert.Equal("Templates not found", (await Assert.ThrowsAsync<Exception>(() => s.DeleteTemplate(T, 1, [a]))).Message);
        }
    }
}
