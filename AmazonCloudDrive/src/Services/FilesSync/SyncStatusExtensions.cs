/*
 * Converts between SyncStatus and TransferStatus by casting underlying values, with Retrying
 * special-cased: Waiting with more than one retry becomes Retrying, and Retrying maps back to
 * Waiting.
 */
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public static class SyncStatusExtensions
    {
        public static TransferStatus ToTransferStatus(this SyncStatus status, int retries)
        {
            // For example, retries 2 gives Retrying, while retries 1 falls through to the cast and
            // keeps Waiting's numeric value.
            if(status == SyncStatus.Waiting && retries > 1)
            {
                return TransferStatus.Retrying;
            }

            return (TransferStatus)status;
        }

        public static SyncStatus ToSyncStatus(this TransferStatus status)
        {
            if(status == TransferStatus.Retrying)
            {
                return SyncStatus.Waiting;
            }

            return (SyncStatus)status;
        }

        [CanBeNull]
        public static SyncStatus? ToSyncStatus([CanBeNull] this TransferStatus? status)
        {
            // A null input yields null instead of a status.
            if(status != null && status.Value == TransferStatus.Retrying)
            {
                return SyncStatus.Waiting;
            }

            if(status != null)
            {
                return (SyncStatus)status.Value;
            }

            return null;
        }
    }
}
