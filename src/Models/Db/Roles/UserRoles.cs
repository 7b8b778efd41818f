/*
 * Identity role extended with a tenant, a display name and access rows that load automatically.
 */
using Microsoft.AspNetCore.Identity;

namespace Models.Db.Roles
{
    public class UserRoles : IdentityRole
    {
        public Guid TenantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public ICollection<RoleAccess>? RoleAccesses { get; set; }
    }
}
