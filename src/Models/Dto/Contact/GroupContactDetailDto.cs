/*
 * Declares a group contact class with no members.
 */
namespace Models.Dto.Contact
{
    public class GroupContactDetailDto
    {
    }
}
