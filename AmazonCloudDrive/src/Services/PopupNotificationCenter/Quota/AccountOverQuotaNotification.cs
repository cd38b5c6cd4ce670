/*
 * Over-quota form of the quota notification: OverQuota type, an error icon and its own message
 * resource. Its intent, action text and single-instance behaviour come from
 * AccountQuotaNotification.
 */
using System.Diagnostics.CodeAnalysis;

using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Quota
{
    [ExcludeFromCodeCoverage]
    public sealed class AccountOverQuotaNotification : AccountQuotaNotification
    {
        public AccountOverQuotaNotification()
            : base(NotificationType.OverQuota)
        {
        }

        public override NotificationIcon Icon => NotificationIcon.Error;

        public override string MessageText => Strings.clouddrive_desktop_statuspopup_notification_overquota;
    }
}
