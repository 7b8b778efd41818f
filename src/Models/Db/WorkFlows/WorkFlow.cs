/*
 * A named workflow in a tenant's workspace whose WorkFlowNodes link back through
 * WorkFlowNode.WorkFlowId; soft-deleted workflows are filtered and CreatedAt is stamped on insert.
 */
namespace Models.Db.WorkFlows
{
    public class WorkFlow
    {
        public long Id { get; set; }
        public Guid TenantId { get; set; }
        public long WorkspaceId { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public int Status { get; set; }
        public string? CreatedById { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public ICollection<WorkFlowNode>? WorkFlowNodes { get; set; }
    }
}
