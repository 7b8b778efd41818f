namespace Models.Dto.Roles
{
    /// <summary>
    /// Declares a role name class with no members.
    /// </summary>
    public class RoleNameDto
    {
    }
}
