/*
 * Item statuses; Created, with value 1, is the only member.
 */
namespace Shared.Constant.Enums
{
    public enum ItemStatus
    {
        Created = 1
    }
}
