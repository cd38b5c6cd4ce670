/*
 * Notification subtype adding a settable campaign URL string that is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Events.Notifications
{
    public class CampaignNotification : CloudDriveNotification
    {
        [ExcludeFromCodeCoverage]
        public string CampaignUrl { get; set; }
    }
}
