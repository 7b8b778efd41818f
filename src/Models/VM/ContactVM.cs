/*
 * Declares the ContactVM type, which has no members to carry.
 */
namespace Models.VM
{
    public class ContactVM
    {
    }
}
