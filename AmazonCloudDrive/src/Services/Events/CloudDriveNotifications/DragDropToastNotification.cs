/*
 * Notification subtype that adds a settable destination node id to its base.
 */
namespace Amazon.CloudDrive.Services.Events.CloudDriveNotifications
{
    public sealed class DragDropToastNotification : CloudDriveNotification
    {
        public string DestinationNodeId { get; set; }
    }
}
