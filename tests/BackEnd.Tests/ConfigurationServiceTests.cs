/*
 * Covers ConfigurationService's add, list, update, activate, delete and duplicate checks for
 * tenant-scoped configurations of type Email (1) or Sms (2). Page always lists Tenant's Email
 * configurations with an Asia/Kolkata time zone and a fixed date format, so Sms rows and other
 * tenants' rows must never show up in it. Stored values are read through a new UnitOfWork over a
 * fresh context, so they come from the database rather than from tracked entities.
 */
using Infrastructure.Services.Implementation;
using Infrastructure.Services.UnitOfWorks;
using Models;
using Models.Dto.Configuration;
using Models.VM;
using Shared.Constant.Enums;
using Xunit;

namespace BackEnd.Tests
{
    public class ConfigurationServiceTests
    {
        private static readonly Guid Tenant = Guid.NewGuid();
        /// <summary>
        /// Type codes passed as the type argument to every service call.
        /// </summary>
        private const int Email = 1, Sms = 2;

        private static Task<SearchPage> Page(ConfigurationService service, SearchPage search) => service.GetAll(Tenant, Email, search, "Asia/Kolkata", "dd/MM/yyyy HH:mm");
        private static List<ConfigurationDto> Rows(SearchPage page) => (List<ConfigurationDto>)page.Data!;
        private static IEnumerable<string> Names(SearchPage page) => Rows(page).Select(x => x.Name);

        private static ConfigurationService New(TestDb db) => new() { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };

        [Fact]
        public async Task Job_AddListUpdateDelete()
        {
            using var db = new TestDb();
            var service = New(db);
            var id = await service.Add(Tenant, new ConfigurationVM { FullName = "News", Type = Email, Config = "news@shop.test" });
            var sms = await service.Add(Tenant, new ConfigurationVM { FullName = "Text", Type = Sms, Config = "SHOP" });

            var repository = new UnitOfWork(db.NewContext()).Configuration;
            var saved = repository.GetById(id)!;
            // For type Email, Config lands in the Email column and SMS stays null. New rows start
            // active with status Created.
            Assert.Equal((true, ItemStatus.Created, "news@shop.test", (string?)null), (saved.Active, saved.Status, saved.Email, saved.SMS));
            Assert.Equal("SHOP", repository.GetById(sms)!.SMS);
            // GetAllDDL filters by type, so the Sms configuration is not listed.
            Assert.Equal(id, Assert.Single(service.GetAllDDL(Tenant, Email)).Id);

            Assert.True(await service.Update(Tenant, id, new ConfigurationVM { FullName = "Letters", Type = Email, Config = "letters@shop.test" }));
            var row = Assert.Single(Rows(await Page(service, new SearchPage())));
            Assert.Equal(("Letters", "letters@shop.test", Email), (row.Name, row.Email, row.Type));
            // The listing shows CreatedAt shifted by Kolkata's fixed 330-minute offset, in the
            // format Page passes.
            Assert.Equal(saved.CreatedAt.AddMinutes(330).ToString("dd/MM/yyyy HH:mm"), row.CreatedAt);

            // After Delete, the row is gone from both the dropdown and the paged listing.
            Assert.True(await service.Delete(Tenant, id, Email));
            Assert.Empty(service.GetAllDDL(Tenant, Email));
            Assert.Empty(Rows(await Page(service, new SearchPage())));
        }

        [Fact]
        public async Task GetAll_PagesSearchesFiltersAndSortsOneTenantAndType()
        {
            using var db = new TestDb();
            var service = New(db);
            foreach (var name in new[] { "Alpha", "Beta", "Gamma" })
            {
                await service.Add(Tenant, new ConfigurationVM { FullName = name, Type = Email });
            }
            await service.Add(Tenant, new ConfigurationVM { FullName = "Alpha text", Type = Sms });
            // Same type and a matching name, but another tenant, so it must never be counted.
            await service.Add(Guid.NewGuid(), new ConfigurationVM { FullName = "Alpha other", Type = Email });
            var beta = service.GetAllDDL(Tenant, Email).Single(x => x.Name == "Beta").Id;

            // With no sort given, the most recently added row comes first. TotalPages is 2 because
            // 3 rows at 2 per page round up.
            var page = await Page(service, new SearchPage { PageSize = 2 });
            Assert.Equal(new[] { "Gamma", "Beta" }, Names(page));
            Assert.Equal((3, 2, true, false), (page.TotalCount, page.TotalPages, page.HasNext, page.HasPrevious));
            page = await Page(service, new SearchPage { PageSize = 2, CurrentPage = 2 });
            Assert.Equal(new[] { "Alpha" }, Names(page));
            Assert.Equal((false, true), (page.HasNext, page.HasPrevious));

            // Search is case-insensitive. "Alpha text" also matches "aLP" but is Sms, so it stays
            // out.
            Assert.Equal(new[] { "Alpha" }, Names(await Page(service, new SearchPage { SearchTerm = "aLP" })));
            // The sort key is matched regardless of case ("name" and "Name").
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Names(await Page(service, new SearchPage { Sort = "asc", SortKey = "name" })));
            Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, Names(await Page(service, new SearchPage { Sort = "desc", SortKey = "Name" })));

            // An inactive row leaves the dropdown. Status 1 lists active rows only, Status 2
            // inactive only, and no Status lists all three.
            Assert.True(await service.MarkActive(Tenant, beta, Email, false));
            Assert.DoesNotContain(service.GetAllDDL(Tenant, Email), x => x.Id == beta);
            Assert.Equal(new[] { "Gamma", "Alpha" }, Names(await Page(service, new SearchPage { Status = 1 })));
            Assert.Equal(new[] { "Beta" }, Names(await Page(service, new SearchPage { Status = 2 })));
            Assert.Equal(3, Rows(await Page(service, new SearchPage())).Count);
        }

        [Fact]
        public async Task ErrorPaths_NotFoundDeleteBulkAndDuplicates()
        {
            using var db = new TestDb();
            var service = New(db);
            var mail = await service.Add(Tenant, new ConfigurationVM { FullName = "Mail", Type = Email });
            var old = await service.Add(Tenant, new ConfigurationVM { FullName = "Old", Type = Email });

            // Updating an existing id under the wrong type, or a missing id, both fail with the
            // requested type's not-found message.
            foreach (var (id, type, message) in new[] { (mail, Sms, "SMS Configuration not found"), (999L, Email, "Email Configuration not found") })
            {
                var error = await Assert.ThrowsAsync<Exception>(() => service.Update(Tenant, id, new ConfigurationVM { FullName = "X", Type = type }));
                Assert.Equal(message, error.Message);
            }
            await Assert.ThrowsAsync<Exception>(() => service.DeleteBulk(Tenant, new[] { 999L }, Email));

            // Duplicate names are matched case-insensitively within one tenant and type.
            var duplicate = Assert.Throws<Exception>(() => service.CheckDuplicate(Tenant, "mAIL", Email));
            Assert.Equal("Email configuration already exist", duplicate.Message);
            // Passing the row's own id excludes it, so renaming a row to its own name passes.
            service.CheckDuplicate(Tenant, "MAIL", Email, mail);
            service.CheckDuplicate(Tenant, "Mail", Sms);
            service.CheckDuplicate(Guid.NewGuid(), "Mail", Email);

            Assert.True(await service.DeleteBulk(Tenant, new[] { mail, old }, Email));
            Assert.Empty(service.GetAllDDL(Tenant, Email));
            Assert.Empty(Rows(await Page(service, new SearchPage())));
            // After the bulk delete, the name is free again.
            service.CheckDuplicate(Tenant, "Mail", Email);
        }
    }
}
