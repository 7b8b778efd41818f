/*
 * User account states: Active is 1 and Inactive is 2.
 */
namespace Shared.Constant.Enums
{
    public enum UserStatus
    {
        Active = 1,
        Inactive
    }
}
