/*
 * Declares the ContactGroupVM type, which has no members to carry.
 */
namespace Models.VM
{
    public class ContactGroupVM
    {
    }
}
