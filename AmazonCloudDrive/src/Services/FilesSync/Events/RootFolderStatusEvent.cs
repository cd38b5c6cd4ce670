/*
 * Event type with no members; subscribers react to its type alone.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public class RootFolderStatusEvent : ICloudDriveEvent
    {
    }
}
