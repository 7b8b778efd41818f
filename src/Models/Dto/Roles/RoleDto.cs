/*
 * A role id and name with its access rows, empty by default.
 */
namespace Models.Dto.Roles
{
    public class RoleDto
    {
        public string Id { get; set; } = string.Empty;
        public string? Name { get; set; }
        public RoleAccessDto[] RoleAccesses { get; set; } = [];
    }
}
