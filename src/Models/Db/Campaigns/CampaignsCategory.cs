/*
 * Campaign category per tenant and workspace; soft-deleted rows are filtered, CreatedAt is stamped
 * on insert, and Campaigns is the inverse of Campaign.CampaignsCategory.
 */
namespace Models.Db.Campaigns
{
    public class CampaignsCategory
    {
        public int Id { get; set; }
        public Guid TenantId { get; set; }
        public long WorkspaceId { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool Active { get; set; }
        public string? CreatedById { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public ICollection<Campaign>? Campaigns { get; set; }
    }
}
