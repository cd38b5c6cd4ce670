using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The menu-bar status: its icon and the message of its tooltip. Two messages are equal when
    /// both parts are, so the menu bar redraws only on a real change.
    /// </summary>
    public sealed record StatusNotificationMessage(NotificationIcon Icon, string Message);
}
