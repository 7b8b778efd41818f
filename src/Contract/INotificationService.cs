/*
 * Declares one parameterless Add operation for implementers to provide.
 */
namespace Infrastructure.Services.Contract
{
    public interface INotificationService
    {
        void Add();
    }
}
