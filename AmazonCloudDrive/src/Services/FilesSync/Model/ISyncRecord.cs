/*
 * Sync-specific read-only view of a transfer record that adds its sync status and transfer kind.
 */
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public interface ISyncRecord : ITransferRecord
    {
        SyncStatus Status { get; }
        SyncTransferType TransferType { get; }
    }
}
