/*
 * Tests TenantService.Update, which writes the organization's name and city onto an added tenant,
 * sets UpdatedAt and throws for an unknown id.
 */
using Infrastructure.Services.Implementation;
using Models.Db.Users;
using Models.VM;
using Xunit;

namespace BackEnd.Tests
{
    public class TenantServiceTests
    {
        [Fact]
        public async Task Update_StoresTheOrganizationAndRefusesAnUnknownTenant()
        {
            using var db = new TestDb();
            var service = new TenantService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            var id = await service.Add(new Tenant { Name = "Shop" });

            Assert.True(await service.Update(id, new OrganizationVM { Name = "Shop Ltd", City = "Pune" }));

            // Read through a new UnitOfWork over a fresh context so the values come from the
            // database rather than from tracked entities.
            var tenant = new Infrastructure.Services.UnitOfWorks.UnitOfWork(db.NewContext()).Tenant.GetById(id)!;
            Assert.Equal(("Shop Ltd", "Pune"), (tenant.Name, tenant.City));
            Assert.NotNull(tenant.UpdatedAt);
            var error = await Assert.ThrowsAsync<Exception>(() => service.Update(Guid.NewGuid(), new OrganizationVM()));
            Assert.Equal("Organization not found", error.Message);
        }
    }
}
