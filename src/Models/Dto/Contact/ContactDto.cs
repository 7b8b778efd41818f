/*
 * Declares a contact class with no members.
 */
namespace Models.Dto.Contact
{
    public class ContactDto
    {
    }
}
