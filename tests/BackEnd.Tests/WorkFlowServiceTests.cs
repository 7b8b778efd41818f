/*
 * Tests WorkFlowService on adding workflows with nodes, reading, listing with sorting and paging,
 * updating, soft deleting, activation and duplicate-name checks. Every workflow built by Vm lives
 * in workspace 1 and has three nodes, so listings can count the nodes on each row. The update test
 * brings in CampaignService and ConfigurationService. Depending on the status of the campaigns
 * using a workflow, an update either renames it in place or adds a new workflow and moves only the
 * campaigns still in progress.
 */
using Infrastructure.Services.Implementation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Models;
using Models.Dto.Workflows;
using Models.VM;
using Shared.Constant;
using Shared.Constant.Enums;
using Xunit;

namespace BackEnd.Tests
{
    public class WorkFlowServiceTests
    {
        private static readonly Guid Tenant = Guid.NewGuid();

        private static WorkFlowService Service(TestDb db) => new() { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };

        /// <summary>
        /// Builds a root node n0 with no parent and two children pointing to n0. Each node gets
        /// template id 10 plus its reply type and a subject of name plus reply type; for Beta that
        /// gives Beta0/10, Beta1/11 and Beta2/12.
        /// </summary>
        private static WorkflowVM Vm(string name, long? mailId = null) => new()
        {
            WorkspaceId = 1, Name = name, WorkflowNodeList = new[] { WorkFlowNodeReplyTypes.Parent, 1, 2 }.Select(r => new WorkflowNodeDto
            {
                NodeId = "n" + r, ParentId = r == 0 ? null : "n0", ReplyType = r, TemplateId = 10 + r, Subject = name + r, EmailId = mailId
            }).ToList()
        };

        /// <summary>
        /// Adds Beta, Gamma and Alpha in that order, which the creation-date sort relies on, and
        /// returns Beta's id.
        /// </summary>
        private static async Task<long> AddThree(WorkFlowService wf, long? mailId = null)
        {
            var id = await wf.AddWorkflow(Tenant, "u", Vm("Beta", mailId));
            await wf.AddWorkflow(Tenant, "u", Vm("Gamma"));
            await wf.AddWorkflow(Tenant, "u", Vm("Alpha"));
            return id;
        }

        private static async Task<List<string>> List(WorkFlowService wf, string column, string order)
        {
            // Page size 2 over three workflows returns the first two rows, while RecordTotalCount
            // still counts all three.
            var page = await wf.GetAllWorkFlow(Tenant, 1, new SearchPage { CurrentPage = 1, PageSize = 2, SortColumn = column, SortOrder = order }, "UTC", "");
            Assert.Equal(3, page.RecordTotalCount);
            var rows = (List<WorkFlowDto>)page.ResponseData!;
            Assert.All(rows, x => Assert.Equal((3, true), (x.WorkflowNodeList.Count, x.CreatedOn > DateTime.MinValue)));
            return rows.Select(x => x.Name).ToList();
        }

        [Fact]
        public async Task AddedWithNodesReadAndListed()
        {
            using var db = new TestDb();
            var service = Service(db);
            var mailId = await new ConfigurationService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper }.Add(Tenant, new ConfigurationVM { Type = (int)ConfigurationType.Email });
            var id = await AddThree(service, mailId);

            var stored = await db.NewContext().WorkFlow.Include(x => x.WorkFlowNodes).SingleAsync(x => x.Id == id);
            Assert.True(stored.IsActive);
            // Each node keeps its subject and template id, and its EmailId is stored as
            // EmailConfigurationId.
            Assert.Equal(new[] { 0, 1, 2 }.Select(r => $"Beta{r}/{10 + r}/{mailId}"),
                stored.WorkFlowNodes!.OrderBy(x => x.ReplyType).Select(x => $"{x.Subject}/{x.TemplateId}/{x.EmailConfigurationId}"));
            Assert.Equal(3, (await service.GetWorkflowById((int)id)).WorkflowNodeList.Count);
            Assert.Equal(3, (await service.GetDDL(Tenant, 1)).Length);
            Assert.Equal(new[] { "Alpha", "Beta" }, await List(service, "Name", "asc"));
        }

        [Fact]
        public async Task ListSortsByCreationDate()
        {
            using var db = new TestDb();
            var service = Service(db);
            await AddThree(service);

            // Alpha was added last and Gamma before it, so descending creation order starts with
            // them.
            Assert.Equal(new[] { "Alpha", "Gamma" }, await List(service, "CreatedOn", "desc"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData(CampaignStatus.Progress)]
        [InlineData(CampaignStatus.Completed)]
        public async Task UpdateRenamesOrForksByCampaignStatus(CampaignStatus? status)
        {
            using var db = new TestDb();
            var service = Service(db);
            var id = await service.AddWorkflow(Tenant, "u", Vm("Old"));
            var campaigns = new CampaignService(Options.Create(new AppSettingsDto())) { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            // No status adds no campaigns; otherwise one campaign gets the given status and a
            // second is completed, each with its own new category.
            foreach (var s in status == null ? [] : new[] { status.Value, CampaignStatus.Completed })
            {
                var campaign = await campaigns.AddCampaign(Tenant, "u", new CampaignVM { CampaignsCategoryId = (int)await campaigns.AddCategory(Tenant, 1, new(), "u"), WorkFlowId = id });
                await campaigns.ChangeStatus(Tenant, campaign, s);
            }

            var mail = await new ConfigurationService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper }.Add(Tenant, new ConfigurationVM { FullName = "M", Type = 1, Config = "m@x.test" });
            await service.UpdateWorkFlow(Tenant, "u", id, Vm("New", mail));

            using var read = db.NewContext();
            var flows = await read.WorkFlow.Include(x => x.WorkFlowNodes).OrderBy(x => x.Id).ToListAsync();
            // Without campaigns the workflow is renamed in place; with them the old one stays and
            // a new workflow holds the new name and nodes.
            Assert.Equal(status == null ? new[] { "New" } : new[] { "Old", "New" }, flows.Select(x => x.Name));
            Assert.Equal(new[] { "New0", "New1", "New2" }, flows.Last().WorkFlowNodes!.Select(x => x.Subject).OrderBy(x => x));
            Assert.All(flows.Last().WorkFlowNodes!, x => Assert.Equal(mail, x.EmailConfigurationId));
            // Only the campaign in progress moves to the new workflow, and completed campaigns
            // keep the old one. Without campaigns there is nothing to compare.
            var moved = status == CampaignStatus.Progress ? flows.Last().Id : id;
            Assert.Equal(new long?[] { moved, id }.Take(status == null ? 0 : 2), read.Campaign.OrderBy(x => x.Id).Select(x => x.WorkFlowId));
        }

        [Fact]
        public async Task DeleteMarkActiveAndDuplicate()
        {
            using var db = new TestDb();
            var service = Service(db);
            var id = await service.AddWorkflow(Tenant, "u", Vm("Gone"));
            var keep = await service.AddWorkflow(Tenant, "u", Vm("Kept"));
            var other = await service.AddWorkflow(Guid.NewGuid(), "u", Vm("Other"));

            Assert.Equal("WorkFlow name already exist", Assert.Throws<Exception>(() => service.CheckDuplicate(Tenant, 1, "Kept")).Message);
            service.CheckDuplicate(Tenant, 1, "Kept", keep);
            Assert.True(await service.DeleteWorkFlow(Tenant, [id, other]));
            using var read = db.NewContext();
            // Nine nodes are stored at first and six remain, so one workflow's three nodes go with
            // the delete.
            Assert.Equal((true, 6), (read.WorkFlow.IgnoreQueryFilters().Single(x => x.Id == id).IsDeleted, read.WorkFlowNode.Count()));
            // Deleting an unknown id, marking the deleted workflow and marking an unknown id all
            // fail with the same message.
            foreach (var call in new Func<Task>[] { () => service.DeleteWorkFlow(Tenant, [9]), () => service.MarkActive(Tenant, id, true), () => service.MarkActive(Tenant, 9, true) })
            {
                Assert.Equal("WorkFlow not found", (await Assert.ThrowsAsync<Exception>(call)).Message);
            }
            Assert.True(await service.MarkActive(Tenant, keep, false));
            // The read context never loaded keep before, so this query sees the change, and the
            // inactive row is returned without ignoring query filters.
            Assert.False(read.WorkFlow.Single(x => x.Id == keep).IsActive);
        }
    }
}
