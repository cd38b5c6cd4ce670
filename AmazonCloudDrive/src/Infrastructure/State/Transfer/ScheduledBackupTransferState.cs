/*
 * Observable state of one scheduled backup, built from a schedule record. The constructor copies
 * the record's id, paused flag and last enumeration time, plus an error passed in separately.
 * Those values change later only when a caller invokes RefreshState or RefreshLastEnumerationTime.
 * Each setter raises change notification only when the value actually differs.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Xray.Models;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{

    public class ScheduledBackupTransferState : BackupTransferState, IScheduledBackupTransferState
    {
        private bool _paused;

        private ScheduleError _error;
        
        private ScanRequestState _scanState;

        private DateTimeOffset _lastEnumerationTime;

        /// <summary>
        /// Kept so RefreshLastEnumerationTime can re-read the time from this same record later.
        /// </summary>
        private readonly IScheduleRecord _scheduleRecord;

        public ScheduledBackupTransferState([NotNull] IScheduleRecord scheduleRecord, ScheduleError error = ScheduleError.None)
        {
            Guard.ArgumentNotNull(scheduleRecord, nameof(scheduleRecord));

            ScheduleId = scheduleRecord.ScheduleId;
            _scheduleRecord = scheduleRecord;
            _paused = scheduleRecord.IsPaused;
            _error = error;
            _lastEnumerationTime = _scheduleRecord.LastEnumerationTime;
        }

        public string ScheduleId { get; }

        public bool Paused
        {
            get { return _paused; }
            private set { this.RaiseAndSetIfChanged(ref _paused, value); }
        }

        public ScheduleError Error
        {
            get { return _error; }
            private set { this.RaiseAndSetIfChanged(ref _error, value); }
        }

        public ScanRequestState ScanState
        {
            get { return _scanState; }
            private set { this.RaiseAndSetIfChanged(ref _scanState, value); }
        }

        public DateTimeOffset LastEnumerationTime
        {
            get => _lastEnumerationTime;
            private set { this.RaiseAndSetIfChanged(ref _lastEnumerationTime, value); }
        }

        /// <summary>
        /// Paused and Error are updated only when a record is supplied. ScanState is always
        /// overwritten, so a call without arguments resets it to NotRequested.
        /// </summary>
        public void RefreshState(IScheduleRecord record = null, ScanRequestState scanRequestState = ScanRequestState.NotRequested)
        {
            if (record != null)
            {
                Paused = record.IsPaused;
                Error = record.ErrorCode;
            }

            ScanState = scanRequestState;
        }

        /// <summary>
        /// Reads from the record captured at construction, not from any record passed to
        /// RefreshState.
        /// </summary>
        public void RefreshLastEnumerationTime() => LastEnumerationTime = _scheduleRecord.LastEnumerationTime;
    }
}
