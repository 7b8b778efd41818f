/*
 * Declares an empty contract that has no members.
 */
namespace Infrastructure.Services.Contract
{
    public interface IProfileService
    {
    }
}
