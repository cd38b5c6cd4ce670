/*
 * Keeps one mutable set of transfer counts and byte totals whose setters raise change
 * notifications, plus totals computed from them. Update copies a whole TransferStatsValue in and
 * brackets the copy with changing and changed notices for the computed totals, because those
 * totals have no setters of their own to raise them. Clear resets through the setters, so each
 * field that changes sends a notification. ClearWithoutEventsTriggering writes the fields directly
 * and sends none.
 */
namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This is intended to be used as an instance where only a single set of stats is needed, such as a global state.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TransferStats : ReactiveLiteObject, ITransferStats
    {
        #region fields

        /// <summary>
        /// Counts are int and byte totals are long; every field starts at zero.
        /// </summary>
        private int _inProgressCount;

        private int _queuedCount;

        private int _failedCount;

        private int _completedCount;

        private int _canceledCount;

        private int _suspendedCount;

        private long _inProgressBytes;

        private long _multipartUploadQueuedBytes;

        private long _simpleUploadQueuedBytes;

        private long _queuedBytes;

        private long _failedBytes;

        private long _completedBytes;

        private long _canceledBytes;

        private long _suspendedBytes;

        #endregion fields

        #region properties

        public int InProgressCount
        {
            get { return _inProgressCount; }
            // RaiseAndSetIfChanged is the single path through which each stored property writes
            // its field and raises its notifications; all fourteen properties follow this same
            // pattern.
            set { this.RaiseAndSetIfChanged(ref _inProgressCount, value); }
        }

        public int QueuedCount
        {
            get { return _queuedCount; }
            set { this.RaiseAndSetIfChanged(ref _queuedCount, value); }
        }

        public int FailedCount
        {
            get { return _failedCount; }
            set { this.RaiseAndSetIfChanged(ref _failedCount, value); }
        }

        public int CompletedCount
        {
            get { return _completedCount; }
            set { this.RaiseAndSetIfChanged(ref _completedCount, value); }
        }

        public int CanceledCount
        {
            get { return _canceledCount; }
            set { this.RaiseAndSetIfChanged(ref _canceledCount, value); }
        }

        public int SuspendedCount
        {
            get { return _suspendedCount; }
            set { this.RaiseAndSetIfChanged(ref _suspendedCount, value); }
        }

        public long InProgressBytes
        {
            get { return _inProgressBytes; }
            set { this.RaiseAndSetIfChanged(ref _inProgressBytes, value); }
        }

        /// <summary>
        /// This total and SimpleUploadQueuedBytes are not part of RemainingBytes or TotalBytes,
        /// which add QueuedBytes instead.
        /// </summary>
        public long MultipartUploadQueuedBytes
        {
            get { return _multipartUploadQueuedBytes; }
            set { this.RaiseAndSetIfChanged(ref _multipartUploadQueuedBytes, value); }
        }

        public long SimpleUploadQueuedBytes
        {
            get { return _simpleUploadQueuedBytes; }
            set { this.RaiseAndSetIfChanged(ref _simpleUploadQueuedBytes, value); }
        }

        public long QueuedBytes
        {
            get { return _queuedBytes; }
            set { this.RaiseAndSetIfChanged(ref _queuedBytes, value); }
        }

        public long FailedBytes
        {
            get { return _failedBytes; }
            set { this.RaiseAndSetIfChanged(ref _failedBytes, value); }
        }

        public long CompletedBytes
        {
            get { return _completedBytes; }
            set { this.RaiseAndSetIfChanged(ref _completedBytes, value); }
        }

        public long CanceledBytes
        {
            get { return _canceledBytes; }
            set { this.RaiseAndSetIfChanged(ref _canceledBytes, value); }
        }

        public long SuspendedBytes
        {
            get { return _suspendedBytes; }
            set { this.RaiseAndSetIfChanged(ref _suspendedBytes, value); }
        }

        /// <summary>
        /// Suspended items count as remaining. With 2 in progress, 3 queued and 1 suspended, this
        /// gives 6.
        /// </summary>
        public int RemainingCount
        {
            get { return InProgressCount + QueuedCount + SuspendedCount; }
        }

        /// <summary>
        /// With the same numbers this gives 5, because the suspended item is left out.
        /// </summary>
        public int RemainingCountWithoutSuspended
        {
            get { return InProgressCount + QueuedCount; }
        }

        public long RemainingBytes
        {
            get { return InProgressBytes + QueuedBytes + SuspendedBytes; }
        }

        /// <summary>
        /// Adding 4 failed, 10 completed and 0 canceled to the remaining 6 gives 20.
        /// </summary>
        public int TotalCount
        {
            get { return RemainingCount + FailedCount + CompletedCount + CanceledCount; }
        }

        public long TotalBytes
        {
            get { return RemainingBytes + FailedBytes + CompletedBytes + CanceledBytes; }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// The computed totals get no notice here, so anything observing only them is not told of
        /// the reset.
        /// </summary>
        public void Clear()
        {
            InProgressCount = 0;
            QueuedCount = 0;
            FailedCount = 0;
            CompletedCount = 0;
            CanceledCount = 0;
            SuspendedCount = 0;
            InProgressBytes = 0;
            QueuedBytes = 0;
            FailedBytes = 0;
            CompletedBytes = 0;
            CanceledBytes = 0;
            SuspendedBytes = 0;
            MultipartUploadQueuedBytes = 0;
            SimpleUploadQueuedBytes = 0;
        }

        /// <summary>
        /// Nothing observing this object is told of the reset, so observers keep the old values
        /// until the next notification arrives.
        /// </summary>
        public void ClearWithoutEventsTriggering()
        {
            // Do not raise any events through the fields
            _inProgressCount = 0;
            _queuedCount = 0;
            _failedCount = 0;
            _completedCount = 0;
            _canceledCount = 0;
            _suspendedCount = 0;
            _inProgressBytes = 0;
            _queuedBytes = 0;
            _failedBytes = 0;
            _completedBytes = 0;
            _canceledBytes = 0;
            _suspendedBytes = 0;
            _multipartUploadQueuedBytes = 0;
            _simpleUploadQueuedBytes = 0;
        }

        public void Update(TransferStatsValue value)
        {
            // The computed count names are announced as changing before any count is set, and as
            // changed only after all six counts are set. This way observers of the totals read
            // them only once every count holds its new value.
            RaisePropertyChanging("RemainingCount");
            RaisePropertyChanging("TotalCount");
            RaisePropertyChanging("RemainingCountWithoutSuspended");
            InProgressCount = value.InProgressCount;
            QueuedCount = value.QueuedCount;
            FailedCount = value.FailedCount;
            CompletedCount = value.CompletedCount;
            CanceledCount = value.CanceledCount;
            SuspendedCount = value.SuspendedCount;
            RaisePropertyChanged("RemainingCount");
            RaisePropertyChanged("TotalCount");
            RaisePropertyChanged("RemainingCountWithoutSuspended");

            // Byte totals get the same bracket; the two upload-queued totals are set inside it but
            // feed neither computed total.
            RaisePropertyChanging("RemainingBytes");
            RaisePropertyChanging("TotalBytes");
            InProgressBytes = value.InProgressBytes;
            QueuedBytes = value.QueuedBytes;
            FailedBytes = value.FailedBytes;
            CompletedBytes = value.CompletedBytes;
            CanceledBytes = value.CanceledBytes;
            SuspendedBytes = value.SuspendedBytes;
            MultipartUploadQueuedBytes = value.MultipartUploadQueuedBytes;
            SimpleUploadQueuedBytes = value.SimpleUploadQueuedBytes;
            RaisePropertyChanged("RemainingBytes");
            RaisePropertyChanged("TotalBytes");
        }

        #endregion methods
    }
}
