/*
 * Table display field targets; Contact, with value 1, is the only member.
 */
namespace Shared.Constant.Enums
{
    public enum TableDisplayFieldTargetTypes
    {
        Contact = 1
    }
}
