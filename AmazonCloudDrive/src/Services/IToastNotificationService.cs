/*
 * Publishes a toast notification, returning a bool for the outcome.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services
{
    public interface IToastNotificationService
    {
        bool Publish(IToastNotification notification);
    }
}
