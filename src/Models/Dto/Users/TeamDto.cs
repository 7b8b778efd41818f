/*
 * A team member's record: user id, names, email, account status, creation time as text, and the
 * attached role.
 */
using Models.Dto.Roles;
using Shared.Constant.Enums;

namespace Models.Dto.Users
{
    public class TeamDto
    {
        public string Id { get; set; } = string.Empty;
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public UserStatus Status { get; set; }
        public string? CreatedAt { get; set; }
        public RoleDto? Roles { get; set; }
    }
}
