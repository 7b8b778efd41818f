/*
 * Template category per tenant and workspace; Templates links templates by TemplateCategoryId,
 * soft-deleted rows are filtered and CreatedAt is stamped on insert.
 */
namespace Models.Db.Templates
{
    public class TemplateCategory
    {
        public int Id { get; set; }
        public Guid TenantId { get; set; }
        public long WorkspaceId { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool Active { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public ICollection<Template>? Templates { get; set; }
    }
}
