/*
 * Opens the URL carried by a LaunchSystemPreferenceIntent through the shared workspace; an intent
 * that is null or has no UrlPath is ignored.
 */
using AppKit;
using Foundation;

using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;

using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandler
{
    public class LaunchSystemPreferenceIntentHandler : IntentEventHandler<LaunchSystemPreferenceIntent>
    {
        protected override void Execute ([AllowNull] LaunchSystemPreferenceIntent value)
        {
            if (value?.UrlPath == null)
            {
                return;
            }

            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(value.UrlPath));
        }
    }
}
