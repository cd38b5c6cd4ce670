/*
 * Immutable event carrying one count; the local folder delete operations publish it with the
 * number of entries under the removed folder.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Events
{
    public class SyncLocalFileDeletedEvent : ICloudDriveEvent
    {
        public SyncLocalFileDeletedEvent(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }
}
