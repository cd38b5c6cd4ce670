/*
 * Groups the three global transfer states, backup, download and sync, as read-only properties.
 */
using Amazon.CloudDrive.Infrastructure.State.Transfer;

namespace Amazon.CloudDrive.Infrastructure.State;

public interface IAppState
{
    IGlobalBackupTransferState BackupTransferState { get; }

    IGlobalDownloadTransferState DownloadTransferState { get; }

    IGlobalSyncTransferState SyncTransferState { get; }
}
