/*
 * Declares the GroupContactDetailVM type, which has no members to carry.
 */
namespace Models.VM
{
    public class GroupContactDetailVM
    {
    }
}
