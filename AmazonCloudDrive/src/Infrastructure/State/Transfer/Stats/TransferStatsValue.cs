/*
 * Carries the same fourteen counts and byte totals as TransferStats as plain auto-properties, so
 * sums can be built without raising any notifications and then applied in one TransferStats.Update
 * call.
 */
namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The class is used for updating the parent global stats, without worrying about raising INotifyPropertyChanging and
    /// INotifyPropertyChanged events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public struct TransferStatsValue
    {
        #region properties

        /// <summary>
        /// As a struct it is copied on assignment and when passed, which is why the extension that
        /// adds into it takes it by ref.
        /// </summary>
        public int InProgressCount { get; set; }

        public int QueuedCount { get; set; }

        public int FailedCount { get; set; }

        public int CompletedCount { get; set; }

        public int CanceledCount { get; set; }

        public int SuspendedCount { get; set; }

        public long InProgressBytes { get; set; }

        public long QueuedBytes { get; set; }

        public long FailedBytes { get; set; }

        public long CompletedBytes { get; set; }

        public long CanceledBytes { get; set; }

        public long SuspendedBytes { get; set; }

        public long MultipartUploadQueuedBytes { get; set; }

        public long SimpleUploadQueuedBytes { get; set; }

        #endregion properties
    }
}
