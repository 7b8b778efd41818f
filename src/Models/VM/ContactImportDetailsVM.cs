/*
 * Declares the ContactImportDetailsVM type, which has no members to carry.
 */
namespace Models.VM
{
    public class ContactImportDetailsVM
    {
    }
}
