/*
 * Holds one row of per-schedule upload counters whose column names match an aggregate query, and
 * reduces them to remaining and completed totals and a single overall status.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    [ExcludeFromCodeCoverage]
    public class UploadStatusInfo
    {
        [Column("scheduleId")]
        public string ScheduleId { get; set; }

        [Column("totalItems")]
        public int TotalCount { get; set; }

        [Column("processingItems")]
        public int ProcessingItems { get; set; }

        [Column("queuedItems")]
        public int QueuedItems { get; set; }

        [Column("remainingBytes")]
        public long RemainingBytes { get; set; }

        [Column("remainingNonImageBytes")]
        public long RemainingNonImageBytes { get; set; }

        [Column("erroredItems")]
        public int ErrorCount { get; set; }

        [Column("canceledItems")]
        public int CanceledCount { get; set; }

        [Column("suspendedItems")]
        public int SuspendedCount { get; set; }

        /// <summary>
        /// Remaining is queued plus processing and completed is the rest of the total; e.g. total
        /// 10, queued 3, processing 1 gives 4 remaining and 6 completed.
        /// </summary>
        public int RemainingCount => QueuedItems + ProcessingItems;
        public int CompletedCount => TotalCount - RemainingCount;

        public TransferStatus Status
        {
            get
            {
                //more processing
                if (ProcessingItems > 0 || (RemainingCount > 0 && SuspendedCount == 0))
                {
                    return TransferStatus.Processing;
                }

                //we're still discovering
                if (QueuedItems > 0)
                {
                    return TransferStatus.Waiting;
                }

                //we have some errors
                if (ErrorCount > 0)
                {
                    return TransferStatus.Errored;
                }

                if(CanceledCount > 0)
                {
                    return TransferStatus.Canceled;
                }

                //no more processing and upload done
                return TransferStatus.Completed;
            }
        }
    }
}
