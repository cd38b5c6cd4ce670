/*
 * Holds every schedule record in memory under a lock and reports each change as a
 * ScheduleChangedEvent. Callers go through it instead of the database directly. The constructor
 * loads all rows into two maps, one keyed by id and one by local path, that share the same record
 * objects. Most mutating methods follow the same order: change the shared record under _lock,
 * write the change to the schedules database (and the manual upload database where needed), then
 * publish an event. The database writes run outside the lock. Queries go through ListSchedules,
 * whose FilterRecords criteria are each ignored when left null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    /// <summary>
    /// SchedulesManager provides an efficient in-memory representation of the schedules. All operations on schedules
    /// should call this interface and let the Manager deal with up dates to database.
    /// 
    /// This also serves as single point of control for propagating events when there is a change in schedule records.
    /// </summary>
    public class SchedulesManager : ISchedulesManager
    {
        /// <summary>
        /// Maps local path to record. It must be kept in step with _scheduleRecordsById whenever a
        /// record is added, removed or moved to a new path.
        /// </summary>
        private readonly IDictionary<string, IScheduleRecord> _scheduleRecordsByPath;
        /// <summary>
        /// The primary map, keyed by schedule id. ListSchedules enumerates this map's values.
        /// </summary>
        private readonly IDictionary<string, IScheduleRecord> _scheduleRecordsById;
        /// <summary>
        /// Guards both maps and the mutable fields of records changed here. Events are sometimes
        /// published while it is held.
        /// </summary>
        private readonly object _lock;
        private readonly ISchedulesDatabase _schedulesDatabase;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly IEventService _eventService;
        private readonly IExternalDriveService _externalDriveService;
        private readonly IHealthMetricService _healthMetricService;

        public SchedulesManager(ISchedulesDatabase schedulesDatabase, 
            IManualUploadDatabase manualUploadDatabase, IHealthMetricService healthMetricService,
            IEventService eventService, IExternalDriveService externalDriveService)
        {
            if (schedulesDatabase == null) throw new ArgumentNullException(nameof(schedulesDatabase));
            if (manualUploadDatabase == null) throw new ArgumentNullException(nameof(manualUploadDatabase));
            if (healthMetricService == null) throw new ArgumentNullException(nameof(healthMetricService));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (externalDriveService == null) throw new ArgumentNullException(nameof(externalDriveService));

            _lock = new object();
            _schedulesDatabase = schedulesDatabase;
            _manualUploadDatabase = manualUploadDatabase;
            _eventService = eventService;
            _externalDriveService = externalDriveService;
            _healthMetricService = healthMetricService;

            // preload all schedule records from the database
            var records = _schedulesDatabase.GetAllSchedules();
            _scheduleRecordsByPath = new Dictionary<string, IScheduleRecord>();
            _scheduleRecordsById = new Dictionary<string, IScheduleRecord>();

            foreach (var rec in records)
            {
                // If two rows share a local path, the one loaded later wins in the path map while
                // both stay in the id map.
                _scheduleRecordsByPath[rec.LocalPath] = rec;
                _scheduleRecordsById[rec.ScheduleId] = rec;
            }
        }

        /// <summary>
        /// A record passes when it satisfies every criterion that is set. For example,
        /// maxLastQuickScanTime = 10:00 keeps a record scanned at 09:59 or exactly 10:00 and drops
        /// one scanned at 10:01.
        /// </summary>
        private static bool FilterRecords(IScheduleRecord record,
            bool? isPaused = null,
            string driveIdentifier = null,
            DateTimeOffset? maxLastQuickScanTime = null,
            DateTimeOffset? maxLastDeepScanTime = null,
            string pathBeginning = null,
            bool? skipNonRetriableErrors = null)
        {
            if (isPaused != null && record.IsPaused != isPaused.Value)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(driveIdentifier) && record.DriveIdentifier != driveIdentifier)
            {
                return false;
            }

            if (maxLastQuickScanTime != null && record.LastScanTime > maxLastQuickScanTime.Value)
            {
                return false;
            }

            if (maxLastDeepScanTime != null && record.LastDeepScanTime > maxLastDeepScanTime.Value)
            {
                return false;
            }

            // Only applies when skipNonRetriableErrors is true; false behaves the same as null.
            if (skipNonRetriableErrors != null && skipNonRetriableErrors.Value && !record.ErrorCode.IsRetriable())
            {
                return false;
            }

            if (!string.IsNullOrEmpty(pathBeginning))
            {
                // This is an ordinal string prefix, not a folder match. "/Volumes/A" also matches
                // "/Volumes/AB/Photos".
                if(!record.LocalPath.StartsWith(pathBeginning, StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        public IEnumerable<IScheduleRecord> ListSchedules(bool? isPaused = null,
            string driveIdentifier = null,
            int? count = null,
            DateTimeOffset? maxLastQuickScanTime = null,
            DateTimeOffset? maxLastDeepScanTime = null,
            string pathBeginning = null,
            bool? skipNonRetriableErrors = null)
        {
            lock(_lock)
            {
                var filtered = _scheduleRecordsById.Values.Where(rec => FilterRecords(rec, isPaused, driveIdentifier,
                    maxLastQuickScanTime, maxLastDeepScanTime, pathBeginning, skipNonRetriableErrors));

                // A null count takes every matching record. A count of 0 yields an empty list.
                var items = filtered.Take(count ?? _scheduleRecordsById.Count);
                // The list is built inside the lock, so callers get a fixed list. Its elements are
                // still the shared record objects from the maps.
                var result = items.ToList();

                return result;
            }
        }

        /// <summary>
        /// Every save overwrites the record's ErrorCode with error, which defaults to None, so a
        /// save without an error clears any earlier one. The record must also implement
        /// IMutableScheduleRecord, or the cast throws.
        /// </summary>
        public bool SaveScheduleRecord(IScheduleRecord record, ScheduleError error = ScheduleError.None)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            var updateRecord = false;
            lock (_lock)
            {
                var rec = (IMutableScheduleRecord) record;
                rec.ErrorCode = error;

                // A record counts as existing only if its id is known and its drive identifier
                // equals the stored one. The same id on a different drive takes the create path
                // and is inserted instead of updated.
                updateRecord = _scheduleRecordsById.TryGetValue(record.ScheduleId, out var existingRecord) 
                    && existingRecord.DriveIdentifier == record.DriveIdentifier;

                //  We need to update the data that is already available in memory, if not the recurring
                //  dashboard update task will overwrite the properties.
                if (updateRecord)
                {
                    if (record.ScheduleId != existingRecord.ScheduleId)
                        return false;

                    // When a different instance with the same id is saved, the old path entry is
                    // dropped and both maps are pointed at the new instance.
                    if (!ReferenceEquals(record, existingRecord))
                    {
                        _scheduleRecordsByPath.Remove(existingRecord.LocalPath);
                        AddRecord(record);
                    }

                    _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Modify));
                }
                else
                {
                    AddRecord(record);

                    //  We need to update the data that is already available in memory, if not the recurring
                    //  dashboard update task will overwrite the properties.
                    var details = _externalDriveService.GetDetails(record.LocalPath);
                    rec.DriveIdentifier = details?.ExternalDriveIdentifier;
                    rec.DriveName = details?.DisplayName;

                    _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Create));
                }
            }

            // Soft and hard error counts are added after the maps are updated. Other error codes
            // add no metric.
            var scheduleError = record.ErrorCode;

            if (scheduleError == ScheduleError.ConnectionError || scheduleError == ScheduleError.ExternalDriveNotIdentified)
            {
                App.AddHealthMetric(HealthMetrics.Schedules.NumOfSoftError, 1, level: LogEventLevel.Information);
            }
            else if(scheduleError == ScheduleError.ExternalDriveMissing)
            {
                App.AddHealthMetric(HealthMetrics.Schedules.NumofHardError, 1, level: LogEventLevel.Information);
            }

            // The in-memory maps and the published event are already changed when the database
            // write runs. Its result is returned as is.
            return _schedulesDatabase.SaveScheduleRecord(record, updateRecord);
        }

        /// <summary>
        /// The record is removed from memory and cancellation is signalled first, then the Delete
        /// event is published. Upload and backup rows for the schedule are cleaned up before the
        /// schedule row is deleted; the return value reflects only that last delete.
        /// </summary>
        public bool DeleteScheduleRecord(IScheduleRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            RemoveRecord(record);

            _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Delete));
            _manualUploadDatabase.CleanupBackupAndUploadsTableForSchedule(record.ScheduleId);
            return _schedulesDatabase.DeleteScheduleRecord(record);
        }

        public void UpdateSchedulePauseState(IScheduleRecord record, bool pause)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            lock(_lock)
            {
                var rec = (IMutableScheduleRecord) record;
                // The shared record changes under the lock, while the database write and events
                // happen after it is released.
                rec.IsPaused = pause;
            }

            _schedulesDatabase.UpdateSchedulePauseState(record, pause);
            if (pause)
            {
                // Pausing suspends the schedule's uploads and resets its non-finalized items to
                // waiting before ScheduleSuspendedEvent is published. Resuming only publishes the
                // Modify event.
                _manualUploadDatabase.SuspendUploadsForSchedule(record.ScheduleId);
                _manualUploadDatabase.ResetNonFinalizedToWaiting(record.ScheduleId);
                _eventService.Publish(new ScheduleSuspendedEvent() { ScheduleId = record.ScheduleId });
            }

            _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Modify));
        }

        public bool UpdateSchedulesPauseState(bool pause)
        {
            // The database changes every schedule row first. For a pause, all uploads are then
            // suspended, non-finalized items reset and the pending upload cancelled, whatever the
            // database returned.
            var result = _schedulesDatabase.UpdateSchedulesPauseState(pause);
            if (pause)
            {
                _manualUploadDatabase.SuspendAllUploads();   
                _manualUploadDatabase.ResetNonFinalizedToWaiting(null);
                _manualUploadDatabase.CancelPendingUpload();
            }

            // In-memory flags and events change only if the database touched at least one row.
            // Records whose error is not retriable are left out by the filter, so their in-memory
            // IsPaused keeps its old value.
            if(result)
            {
                var records = ListSchedules(skipNonRetriableErrors: true);
                foreach(var rec in records)
                {
                    var convRec = (IMutableScheduleRecord) rec;
                    convRec.IsPaused = pause;
                    _eventService.Publish(new ScheduleChangedEvent(rec, ScheduleChangeType.Modify));

                    if (pause)
                    {
                        _eventService.Publish(new ScheduleSuspendedEvent() { ScheduleId = rec.ScheduleId });
                    }
                }

            }

            return result;
        }

        public void UpdateExternalDrivePath(IScheduleRecord record, DriveDetails driveDetails)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (driveDetails == null) throw new ArgumentNullException(nameof(driveDetails));

            var existingSchedulePath = record.LocalPath;

            //  Typical volume names '/Volumes/XYZ'. Update just the volume name.
            var chunks = existingSchedulePath.Split(Path.VolumeSeparatorChar);
            chunks[2] = driveDetails.VolumeLabel;
            var newSchedulePath = chunks.JoinPathSegmentsBySeparator();

            lock (_lock)
            {
                var rec = (IMutableScheduleRecord) record;
                rec.LocalPath = newSchedulePath;

                // The path map is re-keyed under the same record, while the id map already points
                // to it.
                _scheduleRecordsByPath.Remove(existingSchedulePath);
                _scheduleRecordsByPath[newSchedulePath] = record;
            }

            // The manual upload database is updated before the schedules database, and the Modify
            // event is published after both.
            _manualUploadDatabase.UpdateExternalDrivePath(record.ScheduleId, existingSchedulePath, newSchedulePath);
            _schedulesDatabase.UpdateExternalDrivePath(record.ScheduleId, existingSchedulePath, newSchedulePath);
            _eventService.Publish(new ScheduleChangedEvent(record, ScheduleChangeType.Modify));
        }

        public void UpdateExternalDriveDetails(string oldExternalDriveId, DriveDetails driveDetails)
        {
            if (oldExternalDriveId == null) throw new ArgumentNullException(nameof(oldExternalDriveId));
            if (driveDetails == null) throw new ArgumentNullException(nameof(driveDetails));

            var driveId = driveDetails.ExternalDriveIdentifier;

            // Without this check an empty old id would select every schedule, since FilterRecords
            // ignores an empty driveIdentifier. An empty new id would also leave schedules
            // untagged.
            if (string.IsNullOrEmpty(oldExternalDriveId) || string.IsNullOrEmpty(driveId))
            {
                return;
            }

            var items = ListSchedules(driveIdentifier: oldExternalDriveId);
            lock (_lock)
            {
                // ListSchedules returned a fixed list before the lock was taken here, and each
                // record in it is retagged in place.
                foreach (var conf in items)
                {
                    ((IMutableScheduleRecord)conf).DriveIdentifier = driveId;
                    ((IMutableScheduleRecord)conf).DriveName = driveDetails.DisplayName;

                    _eventService.Publish(new ScheduleChangedEvent(conf, ScheduleChangeType.Modify));
                }
            }

            // The database is retagged by the old identifier, independently of which records were
            // changed in memory above.
            _schedulesDatabase.UpdateExternalDriveDetails(oldExternalDriveId, driveDetails);
        }

        public void AddExternalDriveDetails(DriveDetails driveDetails, string startingPath)
        {
            if (driveDetails == null) throw new ArgumentNullException(nameof(driveDetails));
            if (startingPath == null) throw new ArgumentNullException(nameof(startingPath));

            var driveId = driveDetails.ExternalDriveIdentifier;
            var driveName = driveDetails.DisplayName;

            // An empty new identifier makes the call do nothing. An empty startingPath, however,
            // selects every schedule, since FilterRecords ignores an empty prefix.
            if (string.IsNullOrEmpty(driveId))
            {
                return;
            }

            var items = ListSchedules(pathBeginning: startingPath);
            lock (_lock)
            {
                foreach (var conf in items)
                {
                    var rec = (IMutableScheduleRecord) conf;
                    rec.DriveIdentifier = driveId;
                    rec.DriveName = driveName;

                    _eventService.Publish(new ScheduleChangedEvent(conf, ScheduleChangeType.Modify));
                }
            }

            // The same records retagged in memory are passed on, so the database updates exactly
            // those ids.
            _schedulesDatabase.AddExternalDriveDetails(items.ToList(), driveDetails);
        }

        [CanBeNull]
        public IScheduleRecord GetScheduleRecordById(string scheduleId)
        {
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));
            lock(_lock)
            {   
                // A missing id yields null, not an exception.
                _scheduleRecordsById.TryGetValue(scheduleId, out var record);
                return record;
            }
        }

        [CanBeNull]
        public IScheduleRecord GetScheduleRecordByPath(string localPath)
        {
            if (localPath == null) throw new ArgumentNullException(nameof(localPath));
            lock (_lock)
            {
                _scheduleRecordsByPath.TryGetValue(localPath, out var record);
                return record;
            }
        }

        /// <summary>
        /// The record is looked up by id, but the path entry removed is the one on the passed
        /// record. An unknown id leaves both maps untouched and requests no cancellation.
        /// </summary>
        private void RemoveRecord([NotNull] IScheduleRecord record)
        {
            lock (_lock)
            {
                if (_scheduleRecordsById.TryGetValue(record.ScheduleId, out var existingRecord))
                {
                    // Signal cancellation to the schedule that it is being removed
                    existingRecord.RequestCancellation();

                    _scheduleRecordsByPath.Remove(record.LocalPath);
                    _scheduleRecordsById.Remove(record.ScheduleId);
                }
            }
        }

        private void AddRecord(IScheduleRecord record)
        {
            // A null record, or one without a LocalPath, is silently skipped. Otherwise any
            // existing entries for the same path or id are overwritten.
            if (record != null && record.LocalPath != null)
            {
                lock (_lock)
                {
                    _scheduleRecordsByPath[record.LocalPath] = record;
                    _scheduleRecordsById[record.ScheduleId] = record;
                }
            }
        }
    }
}
