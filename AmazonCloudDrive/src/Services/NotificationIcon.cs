/*
 * States the notification icon can show, from synced to unread notifications.
 */
namespace Amazon.CloudDrive.Services
{
    public enum NotificationIcon
    {
        Synced,
        Processing,
        Errored,
        Paused,
        Idle,
        NoNetwork,
        UnreadNotifications
    }
}
