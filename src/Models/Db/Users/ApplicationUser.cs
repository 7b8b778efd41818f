/*
 * Identity user extended with tenant, names, status and active workspace id; CreatedAt is stamped
 * when the user is first saved through the context's async save.
 */
using Microsoft.AspNetCore.Identity;
using Shared.Constant.Enums;

namespace Models.Db.Users
{
    public class ApplicationUser : IdentityUser
    {
        public Guid TenantId { get; set; }
        public Tenant? Tenant { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public UserStatus Status { get; set; }
        public long ActiveWorkspace { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
