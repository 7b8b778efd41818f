/*
 * Audience kinds for a campaign: Group is 1 and Contact is 2.
 */
namespace Shared.Constant.Enums
{
    public enum AudienceType
    {
        Group = 1,
        Contact
    }
}
