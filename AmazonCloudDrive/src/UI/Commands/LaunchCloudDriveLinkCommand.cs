/*
 * Opens the web destination passed in as the command parameter, then records a ViewContent
 * business metric tagged with that link's Destination.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.UI.Commands
{
    public class LaunchCloudDriveLinkCommand : CommandBase
    {
        readonly ICloudDriveWebNavigator _cloudDriveWebNavigator;

        public LaunchCloudDriveLinkCommand(ICloudDriveWebNavigator cloudDriveWebNavigator)
        {
            _cloudDriveWebNavigator = cloudDriveWebNavigator;
        }

        [Obsolete("If EventService is up and running, use LaunchCloudDriveLinkIntent")]
        public override void Execute(object parameter)
        {
            // Any parameter that is not a CloudDriveLink, including null, is ignored, so nothing
            // is opened and no metric is recorded.
            if (parameter == null || !(parameter is CloudDriveLink))
            {
                return;
            }

            var link = parameter as CloudDriveLink;

            _cloudDriveWebNavigator.NavigateTo(link);

            App.AddBusinessMetric(BusinessMetrics.ViewContent, 1, link.Destination.ToString());
        }
    }
}
