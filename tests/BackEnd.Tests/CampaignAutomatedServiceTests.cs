/*
 * Tests CampaignAutomatedService against a TestDb seeded through the real configuration, template,
 * workflow and campaign services. Seed builds two email senders and one SMS sender, an email
 * feedback template and an SMS template, a workflow whose parent node branches on replies 1 and 2,
 * a category, two contacts and a campaign to both. The tests follow the automated send and a
 * clicked feedback link to the next node, check the data the regular send gathers, make sure bad
 * tokens are refused, and store and find reminder job ids.
 */
using System.Text.RegularExpressions;
using Infrastructure.Services.Implementation;
using Infrastructure.Services.UnitOfWorks;
using Microsoft.Extensions.Options;
using Models;
using Models.Db.Campaigns;
using Models.Db.Contacts;
using Models.Dto.Templates;
using Models.Dto.Workflows;
using Models.VM;
using Shared.Constant;
using Shared.Constant.Enums;
using Xunit;

namespace BackEnd.Tests
{
    public class CampaignAutomatedServiceTests
    {
        private static readonly Guid Tenant = Guid.NewGuid();
        /// <summary>
        /// Workspace id used for everything Seed creates.
        /// </summary>
        private const long Workspace = 5;

        private static CampaignAutomatedService Service(TestDb db)
        {
            // ApiBaseUrl begins every feedback link the tests look for in sent emails.
            var options = Options.Create(new AppSettingsDto { ApiBaseUrl = "http://127.0.0.1:5000" });
            // Each call gets a UnitOfWork over a new context, so it reads saved data instead of
            // entities tracked while seeding.
            return new CampaignAutomatedService(options) { UnitOfWork = new UnitOfWork(db.NewContext()), Mapper = TestDb.Mapper };
        }

        private static WorkflowNodeDto Node(string id, string? parent, int reply, string subject, long template, long email)
        {
            return new WorkflowNodeDto { NodeId = id, ParentId = parent, ReplyType = reply, Subject = subject, TemplateId = template, EmailId = email, NodeType = WorkFlowNodeTypes.Normal };
        }

        private static string Link(string html, string label)
        {
            // Takes the token after campaign= in the link whose text is label; when there is no
            // such link the result is an empty string.
            return Regex.Match(html, "campaign=([^\"]+)\"[^>]*>\\s*" + label + "\\s*<").Groups[1].Value;
        }

        /// <summary>
        /// A campaign to two contacts on a workflow: parent "n1" with children for reply 1 and 2.
        /// </summary>
        private static async Task<long> Seed(TestDb db)
        {
            var configs = new ConfigurationService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            var templates = new TemplateService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            var workflows = new WorkFlowService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            var campaigns = new CampaignService(Options.Create(new AppSettingsDto())) { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            // Type 1 makes an email sender; this one is the campaign's sender, used by the regular
            // send.
            var email = await configs.Add(Tenant, new ConfigurationVM { FullName = "News", Type = 1, Config = "news@shop.test" });
            // The workflow nodes' sender, used by the automated send.
            var flow = await configs.Add(Tenant, new ConfigurationVM { FullName = "Flow", Type = 1, Config = "flow@shop.test" });
            var sms = await configs.Add(Tenant, new ConfigurationVM { FullName = "Text", Type = 2, Config = "+100" });
            // Of the four responses, the last is inactive, and only replies 1 and 2 get child
            // nodes in the workflow below.
            var template = await templates.AddTemplate(Tenant, new TemplateVM
            {
                WorkspaceId = Workspace, Name = "Ask", Subject = "Hi", Content = "<p>Like it?</p>", TemplateTypeId = 1, FeedbackResponseHeading = "Tell us",
                TemplateResponses = [new() { Label = "Yes", ReplyType = 1, Active = true }, new() { Label = "No", ReplyType = 2, Active = true },
                    new() { Label = "Maybe", ReplyType = 3, Active = true }, new() { Label = "Off", ReplyType = 4, Active = false }]
            });
            // TemplateTypeId 2 makes the SMS template, which has content only.
            var text = await templates.AddTemplate(Tenant, new TemplateVM { WorkspaceId = Workspace, Name = "Sms", Content = "Sale today", TemplateTypeId = 2 });
            // n1 has reply type Parent; n2 is its child for reply 1 and n3 its child for reply 2.
            var workflow = await workflows.AddWorkflow(Tenant, "u1", new WorkflowVM
            {
                WorkspaceId = Workspace, Name = "Flow",
                WorkflowNodeList = [Node("n1", null, WorkFlowNodeReplyTypes.Parent, "Start", template, flow), Node("n2", "n1", 1, "Glad", template, flow), Node("n3", "n1", 2, "Sorry", template, flow)]
            });
            var category = await campaigns.AddCategory(Tenant, Workspace, new CampaignCategoryVM { Name = "Cat" }, "u1");
            var contacts = new[] { new Contact { TenantId = Tenant, Email = "a@x.test", PhoneNumber = "1" }, new Contact { TenantId = Tenant, Email = "b@x.test", PhoneNumber = "2" } };
            // The contacts are saved first so they have ids that the campaign's audience can list.
            db.UnitOfWork.Contact.AddRange(contacts);
            await db.UnitOfWork.SaveChangesAsync();
            return await campaigns.AddCampaign(Tenant, "u1", new CampaignVM
            {
                WorkspaceId = Workspace, Name = "Spring", CampaignTypeId = 2, CampaignsCategoryId = (int)category, WorkFlowId = workflow,
                EmailConfigId = email, SMSConfigId = sms, EmailTemplateId = template, SMSTemplateId = text, AudienceType = AudienceType.Contact,
                AudienceId = contacts.Select(x => x.Id).ToList(), CampaignReminder = [new() { Id = 1, Label = "Day 1", Value = "2026-12-20" }]
            });
        }

        [Fact]
        public async Task AutomatedSend_ThenNoButton_GivesTheNextStep()
        {
            using var db = new TestDb();
            var campaign = await Seed(db);
            // Maps each NodeId text to the row id the database gave it.
            var nodes = db.Db.WorkFlowNode.ToDictionary(x => x.NodeId!, x => x.Id);

            // One message per contact, using the parent node's subject and sender.
            var sent = Service(db).SendAutomatedCampaignReminder(Tenant, campaign)!;

            Assert.Equal(["a@x.test", "b@x.test"], sent.Select(x => x.AudienceEmail));
            var first = sent[0];
            Assert.Equal(("Start", "flow@shop.test"), (first.EmailSubject, first.SenderEmail));
            Assert.StartsWith("<p>Like it?</p>", first.EmailTemplate);
            // The first email has two feedback links; Maybe, the reply with no child under n1,
            // gets none.
            Assert.Equal(2, Regex.Matches(first.EmailTemplate!, "http://127.0.0.1:5000/api/campaignAutomated/feedback\\?campaign=").Count);
            Assert.Equal("", Link(first.EmailTemplate!, "Maybe"));

            // Following No from the first contact's email gives node n3's message for that same
            // contact.
            var next = Service(db).Feedback(Link(first.EmailTemplate!, "No"))!;

            Assert.Equal(("Sorry", "flow@shop.test", "a@x.test", "1"), (next.EmailSubject, next.SenderEmail, next.AudienceEmail, next.AudiencePhone));
            // The response records the node reached and the node answered from.
            Assert.Equal((nodes["n3"], nodes["n1"]), (next.CampaignResponse!.NodeId, next.CampaignResponse.PreviousNodeId));
            // At n3 Maybe has a link, but the inactive Off still has none.
            Assert.NotEqual("", Link(next.EmailTemplate!, "Maybe"));
            Assert.Equal("", Link(next.EmailTemplate!, "Off"));
        }

        [Fact]
        public async Task RegularSend_CollectsAudienceTemplatesAndSenders()
        {
            using var db = new TestDb();
            var campaign = await Seed(db);

            // The regular send gathers every contact, both templates and both senders into one
            // object.
            var live = Service(db).SendRegularCampaignReminder(Tenant, campaign)!;

            Assert.Equal(["a@x.test", "b@x.test"], live.AudienceEmails);
            Assert.Equal(["1", "2"], live.AudiencePhone);
            Assert.Equal(("Hi", "<p>Like it?</p>", "Sale today"), (live.EmailSubject, live.EmailTemplate, live.SMSTemplate));
            Assert.Equal(("news@shop.test", "+100"), (live.SenderEmail, live.SenderPhone));
            Assert.Equal("Day 1", Assert.Single(live.CampaignReminder).Name);
            // Another tenant cannot see the campaign, so the result is null.
            Assert.Null(Service(db).SendRegularCampaignReminder(Guid.NewGuid(), campaign));
        }

        [Fact]
        public async Task Feedback_RefusesBadTokensAndEndsWhereNoChildIs()
        {
            using var db = new TestDb();
            var campaign = await Seed(db);
            var token = Link(Service(db).SendAutomatedCampaignReminder(Tenant, campaign)![0].EmailTemplate!, "No");
            var last = Service(db).Feedback(token)!;

            // An empty token and a token with its character at index 20 changed both throw;
            // choosing B for an A makes sure the character really differs.
            foreach (var bad in new[] { "", token.Substring(0, 20) + (token[20] == 'A' ? "B" : "A") + token.Substring(21) })
            {
                Assert.Equal("Invalid campaign response", Assert.Throws<Exception>(() => Service(db).Feedback(bad)).Message);
            }
            // n3 has no children, so answering Yes there gives null.
            Assert.Null(Service(db).Feedback(Link(last.EmailTemplate!, "Yes")));

            var workflows = new WorkFlowService { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
            // Once the workflow is marked inactive, the automated send gives null.
            await workflows.MarkActive(Tenant, db.Db.WorkFlow.Single().Id, false);
            Assert.Null(Service(db).SendAutomatedCampaignReminder(Tenant, campaign));
        }

        [Fact]
        public async Task ReminderJobs_AreFoundForTheAnsweredNodeAndRecipientOnly()
        {
            using var db = new TestDb();
            var service = Service(db);
            var dto = new Models.Dto.Campaign.CampaignResponseDto { CampaignId = 1, WorkFlowId = 2, WorkspaceId = 3, PreviousNodeId = 4, AudienceEmail = "a@x.test" };
            Func<long, string, string, CampaignReminderBackgroundJob> job = (node, email, id) =>
                new CampaignReminderBackgroundJob { CampaignId = 1, WorkflowId = 2, WorkspaceId = 3, NodeId = node, Email = email, JobId = id };
            // j2 differs in node and j3 in email, so only j1 matches node 4 and the first
            // contact's email.
            await service.AddBackgroundJobData([job(4, "a@x.test", "j1"), job(5, "a@x.test", "j2"), job(4, "b@x.test", "j3")]);

            var found = await service.GetAllCampaignReminderJobIds(dto);

            Assert.Equal("j1", Assert.Single(found).JobId);
            // Deletes by row id rather than by job id; afterwards the lookup finds nothing.
            await service.DeleteCampaignReminderJobIds([found[0].Id]);
            Assert.Empty(await service.GetAllCampaignReminderJobIds(dto));
        }
    }
}
