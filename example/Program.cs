// The library at work, as its API would call it: sender, template, workflow, contacts and a
// campaign entered through the services, then the campaign's first emails and one button click.
// No email leaves the machine: the payloads are printed.
using System.Text.RegularExpressions;
using AutoMapper;
using DataAccess;
using Infrastructure;
using Infrastructure.Services.Implementation;
using Infrastructure.Services.UnitOfWorks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Models;
using Models.Db.Contacts;
using Models.Dto.Workflows;
using Models.VM;
using Shared.Constant;
using Shared.Constant.Enums;

// Each run deletes and reuses one temp file, so the database always starts empty; Pooling=False
// stops pooled connections from keeping the file open once disposed.
var file = Path.Combine(Path.GetTempPath(), "backend-example.db");
File.Delete(file);
var options = new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite($"Data Source={file};Pooling=False").Options;
// A short-lived context creates the tables and is disposed before the working context below is
// opened.
using (var created = new ApplicationDbContext(options))
{
    created.Database.EnsureCreated();
}
// One mapper built from MappingProfile serves every service below.
var mapper = new MapperConfiguration(x => x.AddProfile<MappingProfile>()).CreateMapper();
var settings = Options.Create(new AppSettingsDto { ApiBaseUrl = "http://127.0.0.1:5000" });
using var db = new ApplicationDbContext(options);
// The four services share this one UnitOfWork and its context, and the tenant and workspace values
// go into every call.
var unitOfWork = new UnitOfWork(db);
var tenant = Guid.NewGuid();
const long workspace = 1;

var configurations = new ConfigurationService { UnitOfWork = unitOfWork, Mapper = mapper };
var templates = new TemplateService { UnitOfWork = unitOfWork, Mapper = mapper };
var workflows = new WorkFlowService { UnitOfWork = unitOfWork, Mapper = mapper };
var campaigns = new CampaignService(settings) { UnitOfWork = unitOfWork, Mapper = mapper };

// The returned configuration id becomes the sender of the campaign and of every workflow node.
var sender = await configurations.Add(tenant, new ConfigurationVM { FullName = "Newsletter", Type = (int)ConfigurationType.Email, Config = "news@shop.test" });
var category = await templates.AddTemplateCategory(tenant, new TemplateCategoryVM { Name = "Surveys", WorkspaceId = workspace });
// The responses' ReplyType values, 1 for Yes and 2 for No, match the reply values given to the
// child nodes below.
var template = await templates.AddTemplate(tenant, new TemplateVM
{
    WorkspaceId = workspace, TemplateCategoryId = (int)category, TemplateTypeId = 1, Name = "Visit", Subject = "Your visit",
    Content = "<p>Did you enjoy your visit?</p>", FeedbackResponseHeading = "Tell us",
    TemplateResponses = [new() { Label = "Yes", ReplyType = 1, Active = true }, new() { Label = "No", ReplyType = 2, Active = true }]
});
// Builds a node that reuses the one template and sender; ParentId names the parent's NodeId
// string.
WorkflowNodeDto Node(string id, string? parent, int reply, string subject) =>
    new() { NodeId = id, ParentId = parent, ReplyType = reply, Subject = subject, TemplateId = template, EmailId = sender, NodeType = WorkFlowNodeTypes.Normal };
// A three-node tree: ask is the root, thanks hangs under reply 1 and sorry under reply 2.
var workflow = await workflows.AddWorkflow(tenant, "admin", new WorkflowVM
{
    WorkspaceId = workspace, Name = "Visit survey",
    WorkflowNodeList = [Node("ask", null, WorkFlowNodeReplyTypes.Parent, "How was it?"), Node("thanks", "ask", 1, "Thank you!"), Node("sorry", "ask", 2, "We are sorry")]
});

var contacts = new[] { new Contact { TenantId = tenant, Email = "ann@mail.test", PhoneNumber = "+100" }, new Contact { TenantId = tenant, Email = "bob@mail.test", PhoneNumber = "+200" } };
unitOfWork.Contact.AddRange(contacts);
var group = new ContactGroup { TenantId = tenant };
unitOfWork.ContactGroup.Add(group);
// This save assigns the contact and group ids that the join rows below read, so it must come
// before them.
await unitOfWork.SaveChangesAsync();
unitOfWork.GroupContactDetail.AddRange(contacts.Select(x => new GroupContactDetail { ContactGroupId = group.Id, ContactId = x.Id }));
await unitOfWork.SaveChangesAsync();

var campaignCategory = await campaigns.AddCategory(tenant, workspace, new CampaignCategoryVM { Name = "Feedback" }, "admin");
// The audience is the single group, and the category id is cast to int to fit Campaign's int
// category key.
var campaign = await campaigns.AddCampaign(tenant, "admin", new CampaignVM
{
    WorkspaceId = workspace, Name = "After visit", CampaignTypeId = 2, CampaignsCategoryId = (int)campaignCategory, WorkFlowId = workflow,
    EmailConfigId = sender, EmailTemplateId = template, AudienceType = AudienceType.Group, AudienceId = [group.Id], StartDateTime = DateTime.UtcNow
});

// A fresh context has nothing tracked, so the automated service reads what the first context
// saved.
var automated = new CampaignAutomatedService(settings) { UnitOfWork = new UnitOfWork(new ApplicationDbContext(options)), Mapper = mapper };
var sent = automated.SendAutomatedCampaignReminder(tenant, campaign)!;
Console.WriteLine("Step 1: the campaign goes out");
foreach (var email in sent)
{
    Console.WriteLine($"  to {email.AudienceEmail} from {email.SenderEmail}: {email.EmailSubject}");
    // Group 1 is a link's href and group 2 the first word of its text; each pair is printed as a
    // button with its target.
    foreach (Match link in Regex.Matches(email.EmailTemplate!, "href=\"([^\"]+)\"[^>]*>\\s*(\\w+)"))
    {
        Console.WriteLine($"    [{link.Groups[2].Value}] {link.Groups[1].Value}");
    }
}

// Takes what follows campaign= in the href of the first email's link whose text starts with No;
// that value goes to Feedback.
var noLink = Regex.Match(sent[0].EmailTemplate!, "campaign=([^\"]+)\"[^>]*>\\s*No").Groups[1].Value;
var next = automated.Feedback(noLink)!;
Console.WriteLine("Step 2: " + sent[0].AudienceEmail + " clicks No");
Console.WriteLine($"  next email to {next.AudienceEmail}: {next.EmailSubject}");
