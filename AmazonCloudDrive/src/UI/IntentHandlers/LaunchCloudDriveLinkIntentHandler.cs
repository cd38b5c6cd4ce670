using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Opens the web page of the intent's link in the browser and records the view, tagged with
    /// the link's destination. An intent without a link does nothing.
    /// </summary>
    public class LaunchCloudDriveLinkIntentHandler : IntentEventHandler<LaunchCloudDriveLinkIntent>
    {
        [AllowNull] private readonly ICloudDriveWebNavigator _cloudDriveWebNavigator;

        public LaunchCloudDriveLinkIntentHandler([AllowNull] ICloudDriveWebNavigator cloudDriveWebNavigator)
        {
            _cloudDriveWebNavigator = cloudDriveWebNavigator ??
                                      throw new ArgumentNullException(nameof(cloudDriveWebNavigator));
        }

        protected override void Execute(LaunchCloudDriveLinkIntent value)
        {
            if (value.Link == null)
            {
                return;
            }

            _cloudDriveWebNavigator.NavigateTo(value.Link);
            App.AddBusinessMetric(BusinessMetrics.ViewContent, 1, value.Link.Destination.ToString());
        }
    }
}
