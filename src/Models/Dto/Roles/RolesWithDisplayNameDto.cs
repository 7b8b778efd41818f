namespace Models.Dto.Roles
{
    /// <summary>
    /// Declares a roles class with no members.
    /// </summary>
    public class RolesWithDisplayNameDto
    {
    }
}
