/*
 * Describes one queued request to scan a backup schedule. It carries the schedule record, the scan
 * type, a state and flags for deferring uploads and forcing the scan. Its earliest dequeue time is
 * the creation time plus StartDelay. Equality depends only on the scan type and the record, so two
 * requests with different flags or states count as the same request.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database.ManualUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Schedules
{
    public class BackupScanRequest
    {
        /// <summary>
        /// Set once from DateTimeOffset.Now in the public constructor; DequeueDate is derived from
        /// it.
        /// </summary>
        private readonly DateTimeOffset _requestCreatedDate;

        public bool DeferUploads { get; set; } = true;
        public TimeSpan StartDelay { get; set; } = TimeSpan.Zero;
        [ExcludeFromCodeCoverage]
        private BackupScanRequest() { }

        public BackupScanRequest(IScheduleRecord record, BackupScanType backupScanType)
        {
            Record = record;
            BackupScanType = backupScanType;
            _requestCreatedDate = DateTimeOffset.Now;
        }

        public IScheduleRecord Record { get; }

        /// <summary>
        /// Indicated wether or not to include a full directory scan as part of the backup request
        /// </summary>
        public BackupScanType BackupScanType { get; }

        public ScanRequestState ScanRequestState { get; set; } = ScanRequestState.Queued;

        public bool ForceScan { get; set; } = false;

        /// <summary>
        /// A request created at 10:00:00 with a StartDelay of 30 seconds gives 10:00:30. Because
        /// StartDelay is settable, changing it later moves the dequeue date.
        /// </summary>
        public DateTimeOffset DequeueDate => _requestCreatedDate + StartDelay;

        /// <summary>
        /// DeferUploads, StartDelay, ForceScan and ScanRequestState are ignored, so a queue can
        /// tell whether a request for the same schedule and scan type already exists.
        /// </summary>
        public override bool Equals([CanBeNull] object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is BackupScanRequest rhs
                   && BackupScanType == rhs.BackupScanType &&
                   Record.Equals(rhs.Record);
        }

        [ExcludeFromCodeCoverage]
        public override int GetHashCode()
        {
            // Hashes only the record. Requests equal under Equals share a record and so share a
            // hash; differing scan types only cause collisions. A null record hashes to 0.
            return Record?.GetHashCode() ?? 0;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Schedule={Record?.LocalPath} ({Record?.ScheduleId}) | DeferUploads={DeferUploads} | BackupScanType={BackupScanType.ToString()}";
        }
    }
}
