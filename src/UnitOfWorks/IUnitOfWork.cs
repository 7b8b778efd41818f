/*
 * Groups one generic repository per entity, each typed by its entity and key type, behind a single
 * SaveChangesAsync call.
 */
using Infrastructure.Services.Repositories;
using Models.Db.Campaigns;
using Models.Db.Config;
using Models.Db.Contacts;
using Models.Db.CustomField;
using Models.Db.Roles;
using Models.Db.Templates;
using Models.Db.Token;
using Models.Db.Users;
using Models.Db.Workspaces;
using Models.Db.WorkFlows;

namespace Infrastructure.Services.UnitOfWorks
{
    public interface IUnitOfWork
    {
        /// <summary>
        /// Keyed by Guid, the same type as the tenantId parameters across the service contracts.
        /// </summary>
        IRepository<Tenant, Guid> Tenant { get; set; }
        IRepository<RefreshToken, Guid> RefreshToken { get; set; }
        /// <summary>
        /// Users and roles are keyed by string, matching the string user and role ids the services
        /// take.
        /// </summary>
        IRepository<ApplicationUser, string> ApplicationUsers { get; set; }
        IRepository<UserRoles, string> UserRoles { get; set; }
        IRepository<TokenBlockList, long> TokenBlockList { get; set; }
        IRepository<Workspace, long> Workspace { get; set; }
        IRepository<ContactGroup, long> ContactGroup { get; set; }
        IRepository<Contact, long> Contact { get; set; }
        IRepository<GroupContactDetail, long> GroupContactDetail { get; set; }
        IRepository<Configuration, long> Configuration { get; set; }
        IRepository<WorkspaceMember, long> WorkspaceMember { get; set; }
        IRepository<RoleAccess, long> RoleAccess { get; set; }
        /// <summary>
        /// TemplateCategory uses an int key, matching the int category ids in ITemplateService.
        /// </summary>
        IRepository<TemplateCategory, int> TemplateCategory { get; set; }
        IRepository<Template, long> Template { get; set; }
        IRepository<TemplateFeedbackResponse, long> TemplateFeedbackResponse { get; set; }
        IRepository<Campaign, long> Campaign { get; set; }
        /// <summary>
        /// CampaignsCategory is declared with a long key.
        /// </summary>
        IRepository<CampaignsCategory, long> CampaignsCategory { get; set; }
        IRepository<CampaignReminder, long> CampaignReminder { get; set; }
        IRepository<WorkFlow, long> WorkFlow { get; set; }
        IRepository<WorkFlowNode, long> WorkFlowNode { get; set; }
        /// <summary>
        /// Settings, CampaignAudience and the custom field repositories below use int keys.
        /// </summary>
        IRepository<Settings, int> Settings { get; set; }
        IRepository<CampaignAudience, int> CampaignAudience { get; set; }
        IRepository<CustomFields, int> CustomFields { get; set; }
        IRepository<ContactCustomFields, int> ContactCustomFields { get; set; }
        IRepository<CustomFieldTableDisplayFields, int> CustomFieldTableDisplayFields { get; set; }
        /// <summary>
        /// Long keys match the long id array taken by DeleteCampaignReminderJobIds.
        /// </summary>
        IRepository<CampaignReminderBackgroundJob, long> CampaignReminderBackgroundJob { get; set; }
        IRepository<ClaimedCampaign, long> ClaimedCampaign { get; set; }
        /// <summary>
        /// Returns Task&lt;int&gt;. Every repository property has a setter, so any repository can
        /// be replaced after construction.
        /// </summary>
        Task<int> SaveChangesAsync();
    }
}
