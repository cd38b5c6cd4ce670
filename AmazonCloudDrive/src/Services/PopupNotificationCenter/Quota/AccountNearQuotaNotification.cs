/*
 * Near-quota form of the quota notification: NearQuota type, a warning icon and its own message
 * resource. Its intent, action text and single-instance behaviour come from
 * AccountQuotaNotification.
 */
using System.Diagnostics.CodeAnalysis;

using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Quota
{
    [ExcludeFromCodeCoverage]
    public sealed class AccountNearQuotaNotification
        : AccountQuotaNotification
    {
        public AccountNearQuotaNotification()
            : base(NotificationType.NearQuota)
        {
        }

        public override NotificationIcon Icon => NotificationIcon.Warning;

        public override string MessageText => Strings.clouddrive_desktop_statuspopup_notification_nearquota;
    }
}
