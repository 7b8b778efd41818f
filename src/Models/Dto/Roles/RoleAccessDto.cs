/*
 * Mirrors RoleAccess; MappingProfile maps it here by name.
 */
namespace Models.Dto.Roles
{
    public class RoleAccessDto
    {
        public long Id { get; set; }
        public string RoleId { get; set; } = string.Empty;
    }
}
