/*
 * Immutable event carrying one count, fixed in the constructor with no check on its value.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public class SyncCloudNodeTrashedEvent : ICloudDriveEvent
    {
        public SyncCloudNodeTrashedEvent(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }
}
