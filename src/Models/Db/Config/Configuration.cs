/*
 * A tenant's sender setting holding an email or SMS value and a Type number; Campaign and
 * WorkFlowNode reference it through separate email and SMS keys, and soft-deleted rows are
 * filtered.
 */
using Shared.Constant.Enums;

namespace Models.Db.Config
{
    public class Configuration
    {
        public long Id { get; set; }
        public Guid TenantId { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Type { get; set; }
        public ItemStatus Status { get; set; }
        public bool Active { get; set; }
        public string? Email { get; set; }
        public string? SMS { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
