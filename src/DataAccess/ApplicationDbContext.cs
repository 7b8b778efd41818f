/*
 * Configures the Entity Framework Core context: Identity tables from the base class, one set per
 * application entity, explicit keys where an entity has two navigations of one type, and the
 * soft-delete and creation-time rules. OnModelCreating applies the Identity model first, then the
 * relationships, then the query filters found by reflection.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Models.Db.Campaigns;
using Models.Db.Config;
using Models.Db.Contacts;
using Models.Db.CustomField;
using Models.Db.Roles;
using Models.Db.Templates;
using Models.Db.Token;
using Models.Db.Users;
using Models.Db.WorkFlows;
using Models.Db.Workspaces;

namespace DataAccess
{
    /// <summary>
    /// Rows whose IsDeleted is set are left out of every query, and CreatedAt is set to the UTC
    /// time a row is first saved.
    /// </summary>
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser, UserRoles, string>
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        public DbSet<Tenant> Tenant { get; set; }
        public DbSet<RefreshToken> RefreshToken { get; set; }
        public DbSet<TokenBlockList> TokenBlockList { get; set; }
        public DbSet<Workspace> Workspace { get; set; }
        public DbSet<WorkspaceMember> WorkspaceMember { get; set; }
        public DbSet<ContactGroup> ContactGroup { get; set; }
        public DbSet<Contact> Contact { get; set; }
        public DbSet<GroupContactDetail> GroupContactDetail { get; set; }
        public DbSet<Configuration> Configuration { get; set; }
        public DbSet<Settings> Settings { get; set; }
        public DbSet<RoleAccess> RoleAccess { get; set; }
        public DbSet<TemplateCategory> TemplateCategory { get; set; }
        public DbSet<Template> Template { get; set; }
        public DbSet<TemplateFeedbackResponse> TemplateFeedbackResponse { get; set; }
        public DbSet<CampaignsCategory> CampaignsCategory { get; set; }
        public DbSet<Campaign> Campaign { get; set; }
        public DbSet<CampaignReminder> CampaignReminder { get; set; }
        public DbSet<CampaignAudience> CampaignAudience { get; set; }
        public DbSet<CampaignReminderBackgroundJob> CampaignReminderBackgroundJob { get; set; }
        public DbSet<ClaimedCampaign> ClaimedCampaign { get; set; }
        public DbSet<WorkFlow> WorkFlow { get; set; }
        public DbSet<WorkFlowNode> WorkFlowNode { get; set; }
        public DbSet<CustomFields> CustomFields { get; set; }
        public DbSet<ContactCustomFields> ContactCustomFields { get; set; }
        public DbSet<CustomFieldTableDisplayFields> CustomFieldTableDisplayFields { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Base first, so the Identity entities get their keys and tables before the custom
            // rules below.
            base.OnModelCreating(builder);

            // RoleAccess.RoleId is the foreign key to a role; WithOne() leaves RoleAccess with no
            // navigation back.
            builder.Entity<UserRoles>().HasMany(x => x.RoleAccesses).WithOne().HasForeignKey(x => x.RoleId);
            // Every UserRoles query loads its RoleAccesses without an explicit Include.
            builder.Entity<UserRoles>().Navigation(x => x.RoleAccesses).AutoInclude();
            builder.Entity<Campaign>().HasOne(x => x.CampaignsCategory).WithMany(x => x.Campaigns).HasForeignKey(x => x.CampaignsCategoryId).IsRequired(false);
            // Campaign has two Template and two Configuration navigations, so each is tied to its
            // own key here; only EmailTemplate pairs with Template.SurveyReminders.
            builder.Entity<Campaign>().HasOne(x => x.EmailTemplate).WithMany(x => x.SurveyReminders).HasForeignKey(x => x.EmailTemplateId);
            builder.Entity<Campaign>().HasOne(x => x.SMSTemplate).WithMany().HasForeignKey(x => x.SMSTemplateId);
            builder.Entity<Campaign>().HasOne(x => x.EmailConfig).WithMany().HasForeignKey(x => x.EmailConfigId);
            builder.Entity<Campaign>().HasOne(x => x.SMSConfig).WithMany().HasForeignKey(x => x.SMSConfigId);
            // Same for the node's two Configuration navigations, keyed by EmailConfigurationId and
            // SMSConfigurationId.
            builder.Entity<WorkFlowNode>().HasOne(x => x.EmailConfiguration).WithMany().HasForeignKey(x => x.EmailConfigurationId);
            builder.Entity<WorkFlowNode>().HasOne(x => x.SMSConfiguration).WithMany().HasForeignKey(x => x.SMSConfigurationId);

            // Matches types whose CLR class has a public bool IsDeleted; a bool? does not match.
            // Here those are Campaign, CampaignsCategory, Configuration, Template,
            // TemplateCategory and WorkFlow. ToList fixes the list before the loop edits the
            // model.
            foreach (var type in builder.Model.GetEntityTypes().Select(x => x.ClrType).Where(x => x.GetProperty("IsDeleted")?.PropertyType == typeof(bool)).ToList())
            {
                // The type is known only at run time, so the lambda x => !x.IsDeleted is assembled
                // as an expression tree.
                var row = Expression.Parameter(type, "x");
                builder.Entity(type).HasQueryFilter(Expression.Lambda(Expression.Not(Expression.Property(row, "IsDeleted")), row));
            }
        }

        /// <summary>
        /// DbContext's SaveChangesAsync(CancellationToken) calls this overload with true, so both
        /// async saves pass through here.
        /// </summary>
        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            // Only Added entries are stamped, so updates keep the stored CreatedAt, and any value
            // set on a new row is overwritten.
            foreach (var entry in ChangeTracker.Entries().Where(x => x.State == EntityState.Added))
            {
                var createdAt = entry.Metadata.FindProperty("CreatedAt");
                // The property must exist in the model with type DateTime exactly; a DateTime?
                // CreatedAt is left alone.
                if (createdAt != null && createdAt.ClrType == typeof(DateTime))
                {
                    entry.CurrentValues[createdAt] = DateTime.UtcNow;
                }
            }
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }
    }
}
