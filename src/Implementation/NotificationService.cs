/*
 * Notification service built on the shared base service and its service contract.
 */
using Infrastructure.Services.Contract;
using Models;
using System.Text.Json;

namespace Infrastructure.Services.Implementation
{
    public class NotificationService : BaseService, INotificationService
    {
        public void Add()
        {

        }
    }
}
