/*
 * Empty notification subtype; only its type sets it apart from other notifications.
 */
namespace Amazon.CloudDrive.Services.Events.CloudDriveNotifications
{
    public class FileNameConflictNotification : CloudDriveNotification
    {
    }
}
