/*
 * Groups the data repositories around one ApplicationDbContext so that work on different entities
 * can be committed together. The constructor builds every repository on the context it receives
 * and keeps that same context for SaveChangesAsync. As a result, changes the repositories track on
 * it are written by one call. For example, AuthTokenService adds or removes RefreshToken rows and
 * then calls SaveChangesAsync. Repositories are plain settable properties, one per entity.
 */
using DataAccess;
using Infrastructure.Services.Repositories;
using Models.Db.Token;
using Models.Db.Users;
using Models.Db.Roles;
using Models.Db.Workspaces;
using Models.Db.Contacts;
using Models.Db.Config;
using Models.Db.Templates;
using Models.Db.Campaigns;
using Models.Db.WorkFlows;
using Models.Db.CustomField;

namespace Infrastructure.Services.UnitOfWorks
{
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// This is the same context instance that each repository was given, and SaveChangesAsync
        /// commits through it.
        /// </summary>
        private readonly ApplicationDbContext dBContext;

        /// <summary>
        /// All repositories are created up front on the passed context, even those a caller never
        /// uses.
        /// </summary>
        public UnitOfWork(ApplicationDbContext dB)
        {
            dBContext = dB;
            // The second type argument varies by entity: Guid here and for RefreshToken, string
            // for users and user roles, int for template categories, settings, campaign audiences
            // and the custom-field repositories, and long for the rest.
            Tenant = new Repository<Tenant, Guid>(dB);
            RefreshToken = new Repository<RefreshToken, Guid>(dB);
            ApplicationUsers = new Repository<ApplicationUser, string>(dB);
            UserRoles = new Repository<UserRoles, string>(dB);
            // AddBlockList in AuthTokenService writes its signature-stripped tokens here.
            TokenBlockList = new Repository<TokenBlockList, long>(dB);
            Workspace = new Repository<Workspace, long>(dB);
            ContactGroup = new Repository<ContactGroup, long>(dB);
            Contact = new Repository<Contact, long>(dB);
            GroupContactDetail = new Repository<GroupContactDetail, long>(dB);
            Configuration = new Repository<Configuration, long>(dB);
            WorkspaceMember = new Repository<WorkspaceMember, long>(dB);
            RoleAccess = new Repository<RoleAccess, long>(dB);
            TemplateCategory = new Repository<TemplateCategory, int>(dB);
            Template = new Repository<Template, long>(dB);
            TemplateFeedbackResponse = new Repository<TemplateFeedbackResponse, long>(dB);
            Campaign = new Repository<Campaign, long>(dB);
            CampaignsCategory = new Repository<CampaignsCategory, long>(dB);
            CampaignReminder = new Repository<CampaignReminder, long>(dB);
            WorkFlow = new Repository<WorkFlow, long>(dB);
            WorkFlowNode = new Repository<WorkFlowNode, long>(dB);
            Settings = new Repository<Settings, int>(dB);
            CampaignAudience = new Repository<CampaignAudience, int>(dB);
            CustomFields = new Repository<CustomFields, int>(dB);
            ContactCustomFields = new Repository<ContactCustomFields, int>(dB);
            CustomFieldTableDisplayFields = new Repository<CustomFieldTableDisplayFields, int>(dB);
            CampaignReminderBackgroundJob = new Repository<CampaignReminderBackgroundJob, long>(dB);
            ClaimedCampaign = new Repository<ClaimedCampaign, long>(dB);
        }

        /// <summary>
        /// Passes the context's result through. Callers such as AuthTokenService call this after
        /// Add or Remove to commit those changes.
        /// </summary>
        public async Task<int> SaveChangesAsync()
        {
            return await dBContext.SaveChangesAsync();
        }

        /// <summary>
        /// The setters allow a repository to be replaced, but one built on a different context
        /// would not be committed by this SaveChangesAsync.
        /// </summary>
        public IRepository<Tenant, Guid> Tenant { get; set; }
        public IRepository<RefreshToken, Guid> RefreshToken { get; set; }
        public IRepository<ApplicationUser, string> ApplicationUsers { get; set; }
        public IRepository<UserRoles, string> UserRoles { get; set; }
        public IRepository<TokenBlockList, long> TokenBlockList { get; set; }
        public IRepository<Workspace, long> Workspace { get; set; }
        public IRepository<ContactGroup, long> ContactGroup { get; set; }
        public IRepository<Contact, long> Contact { get; set; }
        public IRepository<GroupContactDetail, long> GroupContactDetail { get; set; }
        public IRepository<Configuration, long> Configuration { get; set; }
        public IRepository<WorkspaceMember, long> WorkspaceMember { get; set; }
        public IRepository<RoleAccess, long> RoleAccess { get; set; }
        public IRepository<TemplateCategory, int> TemplateCategory { get; set; }
        public IRepository<Template, long> Template { get; set; }
        public IRepository<TemplateFeedbackResponse, long> TemplateFeedbackResponse { get; set; }
        public IRepository<Campaign, long> Campaign { get; set; }
        public IRepository<CampaignsCategory, long> CampaignsCategory { get; set; }
        public IRepository<CampaignReminder, long> CampaignReminder { get; set; }
        public IRepository<WorkFlow, long> WorkFlow { get; set; }
        public IRepository<WorkFlowNode, long> WorkFlowNode { get; set; }
        public IRepository<Settings, int> Settings { get; set; }
        public IRepository<CampaignAudience, int> CampaignAudience { get; set; }
        public IRepository<CustomFields, int> CustomFields { get; set; }
        public IRepository<ContactCustomFields, int> ContactCustomFields { get; set; }
        public IRepository<CustomFieldTableDisplayFields, int> CustomFieldTableDisplayFields { get; set; }
        public IRepository<CampaignReminderBackgroundJob, long> CampaignReminderBackgroundJob { get; set; }
        public IRepository<ClaimedCampaign, long> ClaimedCampaign { get; set; }
    }
}
