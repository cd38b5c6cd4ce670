namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public static class TransferStatsValueExtensions
    {
        #region methods

        /// <summary>
        /// Adds the upload counts locally, and without triggering the global change events.
        /// </summary>
        /// <param name="toStatsValue">The stats value to which the member count values will be added to.</param>
        /// <param name="statsToAdd">The instance of the transfer stats to add to the stats value reference.</param>
        public static void Add(this ref TransferStatsValue toStatsValue, ITransferStats statsToAdd)
        {
            // Only the source is checked, because a struct argument cannot be null.
            if (statsToAdd == null) throw new ArgumentNullException("statsToAdd");

            toStatsValue.InProgressCount += statsToAdd.InProgressCount;
            toStatsValue.QueuedCount += statsToAdd.QueuedCount;
            toStatsValue.FailedCount += statsToAdd.FailedCount;
            toStatsValue.CompletedCount += statsToAdd.CompletedCount;
            toStatsValue.CanceledCount += statsToAdd.CanceledCount;
            toStatsValue.SuspendedCount += statsToAdd.SuspendedCount;
            toStatsValue.InProgressBytes += statsToAdd.InProgressBytes;
            toStatsValue.QueuedBytes += statsToAdd.QueuedBytes;
            toStatsValue.FailedBytes += statsToAdd.FailedBytes;
            toStatsValue.CompletedBytes += statsToAdd.CompletedBytes;
            toStatsValue.CanceledBytes += statsToAdd.CanceledBytes;
            toStatsValue.SuspendedBytes += statsToAdd.SuspendedBytes;

            // The split queued-byte fields are summed separately from QueuedBytes.
            toStatsValue.MultipartUploadQueuedBytes += statsToAdd.MultipartUploadQueuedBytes;
            toStatsValue.SimpleUploadQueuedBytes += statsToAdd.SimpleUploadQueuedBytes;
        }

        #endregion methods
    }
}
