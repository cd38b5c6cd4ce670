/*
 * Icon kinds for notifications; Information is the default value 0.
 */
namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    public enum NotificationIcon
    {
        Information,
        Warning,
        Error,
        ThisDay,
    }
}
