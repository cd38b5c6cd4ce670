/*
 * Holds one set of transfer counts and byte totals, tagged with a schedule id and a content type,
 * in a shape that SQLite can fill from query columns. Each Column attribute names the result
 * column that a property is read from, so a property is matched by the attribute's name rather
 * than by its own.
 */
namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    using SQLite;

    using Amazon.CloudDrive.Database;

    public struct BackupTransferStatsValue
    {
        [Column("ScheduleId")]
        public string ScheduleId { get; set; }

        [Column("ContentType")]
        public ContentType ContentType { get; set; }

        [Column("InProgressCount")]
        public int InProgressCount { get; set; }

        [Column("QueuedCount")]
        public int QueuedCount { get; set; }

        [Column("FailedCount")]
        public int FailedCount { get; set; }

        [Column("CompletedCount")]
        public int CompletedCount { get; set; }

        [Column("CanceledCount")]
        public int CanceledCount { get; set; }

        [Column("SuspendedCount")]
        public int SuspendedCount { get; set; }

        [Column("InProgressBytes")]
        public long InProgressBytes { get; set; }

        /// <summary>
        /// These two byte totals are kept as separate columns from QueuedBytes and are not summed
        /// into it here.
        /// </summary>
        [Column("MultipartUploadQueuedBytes")]
        public long MultipartUploadQueuedBytes { get; set; }

        [Column("SimpleUploadQueuedBytes")]
        public long SimpleUploadQueuedBytes { get; set; }

        [Column("QueuedBytes")]
        public long QueuedBytes { get; set; }

        [Column("FailedBytes")]
        public long FailedBytes { get; set; }

        [Column("CompletedBytes")]
        public long CompletedBytes { get; set; }

        [Column("CanceledBytes")]
        public long CanceledBytes { get; set; }

        [Column("SuspendedBytes")]
        public long SuspendedBytes { get; set; }
    }
}
