/*
 * Declares the SettingsVM type, which has no members to carry.
 */
namespace Models.VM
{
    public class SettingsVM
    {
    }
}
