/*
 * Custom field targets; Contact, with value 1, is the only member.
 */
namespace Shared.Constant.Enums
{
    public enum CustomFieldsTypes
    {
        Contact = 1
    }
}
