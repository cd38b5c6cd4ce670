/*
 * Turns a list filter into a flag set of transfer statuses and tests one status against it with a
 * bitwise AND.
 */
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// Maps the status filters of the transfer lists to the transfer statuses of the databases.
    /// </summary>
    public static class StatusUiToTransferDatabaseMappings
    {
        /// <summary>
        /// Statuses of records that are being worked on now.
        /// </summary>
        private const TransferStatus InFlight = TransferStatus.Processing | TransferStatus.MultipartUploadCompleting | TransferStatus.Completing;
        private const TransferStatus Pending = TransferStatus.Waiting | TransferStatus.Retrying;

        /// <summary>The statuses a filter shows; null for All (no filter).</summary>
        public static TransferStatus? ToTransferStatusFilter(TransferItemFilter filter)
        {
            switch (filter)
            {
                case TransferItemFilter.Waiting: return Pending;
                case TransferItemFilter.Processing: return InFlight;
                case TransferItemFilter.Completed: return TransferStatus.Completed;
                case TransferItemFilter.Canceled: return TransferStatus.Canceled;
                case TransferItemFilter.Failed: return TransferStatus.Errored;
                // Syncing shows both the pending and the in-flight statuses.
                case TransferItemFilter.Syncing: return Pending | InFlight;
                case TransferItemFilter.Skipped: return TransferStatus.Skipped | TransferStatus.Ignored | TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads;
                // All and any filter value not listed here map to null, which Includes treats as
                // matching every status.
                default: return null;
            }
        }

        public static bool Includes(TransferItemFilter filter, TransferStatus status)
        {
            var statuses = ToTransferStatusFilter(filter);
            // For example, Syncing with Retrying overlaps the Pending flags and gives true;
            // Syncing with Completed gives 0 and false. A status of 0 matches only a null filter.
            return statuses == null || (statuses.Value & status) != 0;
        }
    }
}
