/*
 * Backup events built on a common base that holds an optional schedule id. BackupRequerySuggested
 * requires a schedule id, while BackupRecordsChanged always passes null and instead carries a
 * change type plus the affected records. The extension methods turn one record or a sequence of
 * records into a BackupRecordsChanged event of type Commit or Delete. The single-record overloads
 * wrap the record into a sequence and delegate to the sequence overloads, which all go through the
 * private AsChanged helper.
 */
using System;
using System.Collections.Generic;

using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public abstract class BackupEvent : IBackupEvent
    {
        /// <summary>
        /// Accepts null; each derived constructor decides whether a schedule id is required.
        /// </summary>
        protected BackupEvent(string scheduleId)
        {
            ScheduleId = scheduleId;
        }

        public string ScheduleId { get; }
    }

    public sealed class BackupRequerySuggested : BackupEvent
    {
        public BackupRequerySuggested(string scheduleId) : base(scheduleId)
        {
            // Rejects a null schedule id; the throw happens after the base constructor has already
            // run.
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));
        }
    }

    public sealed partial class BackupRecordsChanged : BackupEvent
    {
        // The records may belong to any schedule, so no schedule id is set.
        public BackupRecordsChanged(RecordChangeType changeType, IEnumerable<IAutoSaveRecord> records) : base(null)
        {
            ChangeType = changeType;
            // Stored as given and not enumerated here, so a deferred query runs again each time a
            // consumer enumerates Records.
            Records = records;
        }

        public RecordChangeType ChangeType { get; }
        public IEnumerable<IAutoSaveRecord> Records { get; }
    }

    public static class AutoSaveRecordEventExtensions
    {
        /// <summary>
        /// Example: record.ToCommitEvent() yields a BackupRecordsChanged with ChangeType Commit, a
        /// null ScheduleId and Records built from the one record.
        /// </summary>
        public static IBackupEvent ToCommitEvent([NotNull] this IAutoSaveRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record
                .FromSingle()
                .ToCommitEvent();
        }

        [NotNull]
        public static IBackupEvent ToCommitEvent([NotNull] this IEnumerable<IAutoSaveRecord> records)
        {
            if (records == null) throw new ArgumentNullException(nameof(records));

            return records
                .AsChanged(RecordChangeType.Commit)
                ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(IBackupEvent)} {nameof(AutoSaveRecordEventExtensions)}.{nameof(ToCommitEvent)}({nameof(IAutoSaveRecord)})' is null.");
        }

        [NotNull]
        public static IBackupEvent ToDeleteEvent([NotNull] this IAutoSaveRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            return record
                .FromSingle()
                .ToDeleteEvent();
        }

        [NotNull]
        public static IBackupEvent ToDeleteEvent([NotNull] this IEnumerable<IAutoSaveRecord> records)
        {
            if (records == null) throw new ArgumentNullException(nameof(records));

            return records
                .AsChanged(RecordChangeType.Delete)
                ?? throw new InvalidOperationException($"[{nameof(NullGuardExtensions.ReturnValueIsNull)}] Return value of method '{nameof(IBackupEvent)} {nameof(AutoSaveRecordEventExtensions)}.{nameof(ToDeleteEvent)}({nameof(IAutoSaveRecord)})' is null.");
        }

        /// <summary>
        /// Single place where a change type is paired with the records; its result comes from a
        /// constructor call and so is never null.
        /// </summary>
        private static IBackupEvent AsChanged(this IEnumerable<IAutoSaveRecord> record, RecordChangeType changeType)
            => new BackupRecordsChanged(changeType, record);
    }
}
