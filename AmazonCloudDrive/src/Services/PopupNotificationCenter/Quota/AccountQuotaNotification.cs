/*
 * Shared base for the quota notifications, offering the manage-storage action text and an intent
 * that opens the ManageStorage link. Built without an expiration, these notifications never auto
 * elapse and stay until elapsed.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Quota
{
    [ExcludeFromCodeCoverage]
    public abstract class AccountQuotaNotification
        : TextNotification
    {
        public AccountQuotaNotification(NotificationType type)
            : base(type)
        {
        }

        public override string IntentText => Strings.clouddrive_desktop_preferences_manageStorage;

        /// <summary>
        /// The parameter is ignored, so every call yields the same kind of intent.
        /// </summary>
        public override UserIntentEvent CreateIntent([CanBeNull] object parameter)
        {
            var intent = new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage);
            if (intent == null)
                throw new System.InvalidOperationException("intent");

            return intent;
        }
    }
}
