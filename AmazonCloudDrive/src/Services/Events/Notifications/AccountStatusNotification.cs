/*
 * Notification subtype without extra data; only its type sets it apart.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Events.Notifications
{
    public class AccountStatusNotification : CloudDriveNotification
    {
    }
}
