/*
 * Carries a user's id, first and last name, and email address.
 */
namespace Models.Dto.Users
{
    public class UserDto
    {
        public string Id { get; set; } = string.Empty;
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
    }
}
