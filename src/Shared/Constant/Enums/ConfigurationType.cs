/*
 * Sender configuration kinds: Email is 1 and SMS is 2.
 */
namespace Shared.Constant.Enums
{
    public enum ConfigurationType
    {
        Email = 1,
        SMS
    }
}
