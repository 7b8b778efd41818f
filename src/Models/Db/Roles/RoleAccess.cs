/*
 * An access row tied to a role by RoleId and auto-loaded with UserRoles.
 */
namespace Models.Db.Roles
{
    public class RoleAccess
    {
        public long Id { get; set; }
        public string RoleId { get; set; } = string.Empty;
    }
}
