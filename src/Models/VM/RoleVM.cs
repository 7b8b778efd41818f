/*
 * Declares the RoleVM type, which has no members to carry.
 */
namespace Models.VM
{
    public class RoleVM
    {
    }
}
