namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// In-place arithmetic on stats objects. Each assignment goes through the property setter, so
    /// one change event can fire per field.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class TransferStatsExtensions
    {
        #region methods

        /// <summary>
        /// Subtracts upload stats from another local stats reference.
        /// </summary>
        /// <param name="fromStats">The instance of transfer stats from which the upload stats will be subtracted from.</param>
        /// <param name="statsToRemove">The amount of stats that will be subtracted from the parent stats reference.</param>
        public static void Subtract(this ITransferStats fromStats, ITransferStats statsToRemove)
        {
            if (fromStats == null) throw new ArgumentNullException("fromStats");
            if (statsToRemove == null) throw new ArgumentNullException("statsToRemove");

            fromStats.InProgressCount -= statsToRemove.InProgressCount;
            fromStats.QueuedCount -= statsToRemove.QueuedCount;
            fromStats.FailedCount -= statsToRemove.FailedCount;
            fromStats.CompletedCount -= statsToRemove.CompletedCount;
            fromStats.CanceledCount -= statsToRemove.CanceledCount;
            fromStats.SuspendedCount -= statsToRemove.SuspendedCount;

            fromStats.InProgressBytes -= statsToRemove.InProgressBytes;
            fromStats.QueuedBytes -= statsToRemove.QueuedBytes;
            fromStats.FailedBytes -= statsToRemove.FailedBytes;
            fromStats.CompletedBytes -= statsToRemove.CompletedBytes;
            fromStats.CanceledBytes -= statsToRemove.CanceledBytes;
            fromStats.SuspendedBytes -= statsToRemove.SuspendedBytes;

            fromStats.MultipartUploadQueuedBytes -= statsToRemove.MultipartUploadQueuedBytes;
            fromStats.SimpleUploadQueuedBytes -= statsToRemove.SimpleUploadQueuedBytes;
        }

        /// <summary>
        /// Adds a stats value into the parent stats reference.
        /// </summary>
        /// <param name="toStats">The instance of transfer stats the value will be appeneded to.</param>
        /// <param name="statsValueToAdd">The amount of stats to add to the parent stats reference.</param>
        public static void Add(this ITransferStats toStats, TransferStatsValue statsValueToAdd)
        {
            if (toStats == null) throw new ArgumentNullException("toStats");

            toStats.InProgressCount += statsValueToAdd.InProgressCount;
            toStats.QueuedCount += statsValueToAdd.QueuedCount;
            toStats.FailedCount += statsValueToAdd.FailedCount;
            toStats.CompletedCount += statsValueToAdd.CompletedCount;
            toStats.CanceledCount += statsValueToAdd.CanceledCount;
            toStats.SuspendedCount += statsValueToAdd.SuspendedCount;

            toStats.InProgressBytes += statsValueToAdd.InProgressBytes;
            toStats.QueuedBytes += statsValueToAdd.QueuedBytes;
            toStats.FailedBytes += statsValueToAdd.FailedBytes;
            toStats.CompletedBytes += statsValueToAdd.CompletedBytes;
            toStats.CanceledBytes += statsValueToAdd.CanceledBytes;
            toStats.SuspendedBytes += statsValueToAdd.SuspendedBytes;

            toStats.MultipartUploadQueuedBytes += statsValueToAdd.MultipartUploadQueuedBytes;
            toStats.SimpleUploadQueuedBytes += statsValueToAdd.SimpleUploadQueuedBytes;
        }

        /// <summary>
        /// Determines if the summed count of the stats has only zeroes in the properties.
        /// </summary>
        /// <param name="stats">The instance of transfer stats to check for zero across all the count properties.</param>
        /// <returns>true if the stats have only zeroes; false otherwise.</returns>
        public static bool HasAllCountsZero(this ITransferStats stats)
        {
            if (stats == null) throw new ArgumentNullException("stats");

            // Uses int arithmetic with no overflow check.
            int sum = stats.InProgressCount
                + stats.QueuedCount
                + stats.FailedCount
                + stats.CompletedCount
                + stats.CanceledCount
                + stats.SuspendedCount;

            return sum == 0;
        }

        #endregion methods
    }
}
