/*
 * Maps one backup schedule to a row of the schedules table and also carries runtime state that is
 * not stored: a cancellation source whose token is handed to work for that schedule.
 * RequestCancellation cancels the current token, and ResetCancellation cancels it and swaps in a
 * fresh source, so work started afterwards gets a live token. LoadDestinationNode resolves the
 * cloud folder for the local path and keeps its node id. Equality and hashing use the schedule id
 * alone.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Schedules;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    [Table("schedules")]
    public sealed class ScheduleRecord : IMutableScheduleRecord
    {
        /// <summary>
        /// Guards cancellation so concurrent callers reach Cancel at most once per source.
        /// </summary>
        private readonly object _cancelLock = new();
        private CancellationTokenSource _cts = new();

        public ScheduleRecord()
        {
            // Each new instance gets a fresh id as 32 hex digits without hyphens and a local
            // creation time; a row read back from the table replaces both when its columns are
            // assigned.
            ScheduleId = System.Guid.NewGuid().ToString("n");
            CreatedDate = System.DateTimeOffset.Now;
        }

        #region Sqlite Columns

        [Column("created_date")]
        public System.DateTimeOffset CreatedDate { get; set; }

        [PrimaryKey, Column("id")]
        public string ScheduleId { get; set; }

        /// <summary>
        /// With drive_identifier this forms a unique key, so a local path can be scheduled only
        /// once per drive.
        /// </summary>
        [Indexed("UIX_schedule_record", 1, Unique = true), Column("local_path")]
        public string LocalPath { get; set; }

        /// <summary>
        /// Guaranteed to be non-null after the schedule is initialized in the schedule processing pipeline.
        /// Before then, can be null. 
        /// </summary>
        [Column("destination_node_id")]
        public string DestinationNodeId { get; set; }

        [Column("interval")]
        public string Interval { get; set; }

        [Column("last_scan_time")]
        public System.DateTimeOffset LastScanTime { get; set; }

        [Column("last_enumeration_time")]
        public System.DateTimeOffset LastEnumerationTime { get; set; }

        [Column("last_deep_scan_time")]
        public System.DateTimeOffset LastDeepScanTime { get; set; }

        [Column("content_filter")]
        public ContentFilter ContentFilter { get; set; }

        [Column("error_code")]
        public ScheduleError ErrorCode { get; set; }

        [Column("paused")]
        public bool IsPaused { get; set; }

        [Column("dedupe_photos_videos")]
        public DeduplicateOptions DeduplicateOptions { get; set; }

        [Indexed("UIX_schedule_record", 2, Unique = true), Column("drive_identifier")]
        public string DriveIdentifier { get; set; }

        [Column("drive_name")]
        public string DriveName { get; set; }

        [Column("conflict_resolution")]
        public ConflictResolution ConflictResolution { get; set; }

        #endregion

        /// <summary>
        /// Cancelled when the Backup gets deleted
        /// </summary>
        public CancellationToken Token => _cts.Token;

        public void RequestCancellation()
        {
            // The outer check skips the lock once cancelled; the inner check repeats it under the
            // lock because another caller may have cancelled in between.
            if (!_cts.IsCancellationRequested)
            {
                lock (_cancelLock)
                {
                    if (!_cts.IsCancellationRequested)
                    {
                        _cts.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling first makes every token already handed out observe cancellation; the source
        /// is then swapped atomically so Token returns the new one, and the old source is disposed.
        /// </summary>
        public void ResetCancellation()
        {
            RequestCancellation();

            var newSource = new CancellationTokenSource();
            var oldCts = Interlocked.Exchange(ref _cts, newSource);
            oldCts.Dispose();
        }

        /// <summary>
        /// Suggested cloud path segments come from LocalPath, and the destination found or created
        /// for them supplies DestinationNodeId, which becomes null when no node comes back.
        /// </summary>
        public async Task LoadDestinationNode(IBackupPathMapper backupPathMapper)
        {
            if(backupPathMapper == null)
            {
                throw new System.ArgumentNullException(nameof(backupPathMapper));
            }
            var suggestedPath = backupPathMapper
                .GetSuggestedCloudPathSegmentsForLocalPath(LocalPath);

            var destinationNode = await backupPathMapper
                .GetOrCreateBackupDestination(suggestedPath)
                .ConfigureAwait(false);

            this.DestinationNodeId = destinationNode?.NodeId;
        }

        /// <summary>
        /// Two instances for the same schedule match even when other columns differ; GetHashCode
        /// uses the same field so hashing agrees with this.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is ScheduleRecord record &&
                    ScheduleId == record.ScheduleId;
        }

        public override int GetHashCode()
        {
            return -757807383 + EqualityComparer<string>.Default.GetHashCode(ScheduleId);
        }

        public override string ToString()
        {
            return $"BackupRecord: path={LocalPath} | destination={DestinationNodeId} | error={ErrorCode}";
        }
    }
}
