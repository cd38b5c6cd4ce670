/*
 * Keeps the local SQLite record of uploads, of scheduled backup items and of multipart upload
 * parts. A status change such as SetProcessing, UpdateStatus or ResetToWaiting does several things
 * in order: it updates every pending uploads row that shares the path and destination, mirrors the
 * new values into the matching backup row for scheduled uploads, re-reads the changed rows, and
 * only then publishes events. MigrateDatabase brings an older file forward one version at a time.
 * Counts, stats and filters treat any status below Completed as pending. Retry timing comes from
 * backoff strategies that read app settings on each use, and two static counters throttle crash
 * logs from the background cleanup of parts.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security ;
using System.Text;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Weblab;
using Newtonsoft.Json;
using Serilog;
using Splat;
using SQLite;
using ILogger = Serilog.ILogger;
using static Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase;
using HealthMetrics = Amazon.CloudDrive.HealthMetrics;
using Amazon.CloudDrive.Services.CloudDrive;

namespace Amazon.CloudDrive.Database.ManualUpload {
    /// <summary>
    /// Local SQLite store for manual uploads, scheduled backup rows and multipart upload parts.
    /// Every status change goes through here so that the uploads table, the backup table and the
    /// published events stay in step.
    /// </summary>
    public class ManualUploadDatabase : TransferDatabase, IMultipartDatabase, IManualUploadDatabase, ITransferDatabase, IAutoSaveDatabase {
        /// <summary>
        /// Only a file name. When no path is supplied, the constructor passes this name through the
        /// customer info to get a per-customer file name, then places that file under the app's
        /// database storage folder.
        /// </summary>
        private const string DatabaseName = "uploads.db";
        /// <summary>
        /// Used twice in ManualRetryRecords: as the starting capacity of the overlapping and
        /// non-overlapping id lists, and as the size at which either list is flushed as one UPDATE
        /// statement.
        /// </summary>
        private const int ManualRetryBatchSize = 900;
        /// <summary>
        /// Static, so every instance in the process shares one count rather than keeping one per
        /// database file. Only TryDeleteObsoleteParts reads this counter, adds to it or sets it
        /// back to zero.
        /// </summary>
        private static int _countDatabaseLockedErrors = 0;
        /// <summary>
        /// Also static and shared. Nothing in this class sets it back to zero. Once it reaches
        /// MaxCrashesAllowed, every later threshold hit in TryDeleteObsoleteParts also writes the
        /// App crash log.
        /// </summary>
        private static int _countCrashes = 0;
        /// <summary>
        /// 1 * 60 * 24 * 4 = 5760 consecutive locked or busy failures of TryDeleteObsoleteParts
        /// before one crash log is written. Any success resets the counter to zero.
        /// </summary>
        private const int MaxCountDatabaseLockedErrors = 1 * 60 * 24 * 4;
        /// <summary>
        /// Compared with &gt;= against _countCrashes after the increment. The fifth Database crash
        /// log raised by TryDeleteObsoleteParts is therefore the first one preceded by an App crash
        /// log, and every later one is too.
        /// </summary>
        private const int MaxCrashesAllowed = 5;
        /// <summary>
        /// Statuses are ordered: every value below Completed counts as pending. The many "status
        /// &lt; ?" filters and the stats queries depend on that ordering, so inserting an enum
        /// value below Completed changes what counts as pending.
        /// </summary>
        public static readonly TransferStatus FinalizedTransferStatusStartValue = TransferStatus.Completed;
        /// <summary>
        /// Obsolete parts are only deleted once more than 220 of them exist. Below that, the
        /// background pass returns 0 without writing.
        /// </summary>
        private const int LimitObsoleteParts = 220;

        /// <summary>
        /// Finds the row for a folder and the rows of its direct children. The full path of a row
        /// is built as schedule_path + separator + relative_path (or relative_parent_path), and
        /// trailing separators are trimmed before comparing with the folder path. Parameter order:
        /// schedule id, then separator, separator, path, twice.
        /// </summary>
        private const string ImmediateChildrenRecordsBaseQuery = @"select * from backup
                                                                    where schedule_id = ?
                                                                    and (rtrim(schedule_path || ? || relative_path, ?) = ?
                                                                         or rtrim(schedule_path || ? || relative_parent_path, ?) = ?)";

        /// <summary>
        /// Lists the parts of one upload, optionally narrowed to a single status. Null arguments
        /// are rejected before Safe runs, so those exceptions reach the caller. A read that throws
        /// inside Safe comes back as null rather than as an empty list.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public IReadOnlyCollection<MultipartUploadRecord> GetAllParts(string nodeId, string uploadId, TransferStatus? status = null) {
            if (nodeId == null) {
                throw new ArgumentNullException(nameof(nodeId));
            }

            if (uploadId == null) {
                throw new ArgumentNullException(nameof(uploadId));
            }

            // Failures are reported under the action name "GetSpecificPart", not under this
            // method's own name.
            return Safe($"GetSpecificPart", () => {
                return this.Read(conn => {
                    // The table name comes from the MultipartUploadRecord mapping, so this
                    // hand-written SQL follows whatever name the mapping declares rather than
                    // repeating it as a literal.
                    string tableName = conn.GetMapping<MultipartUploadRecord>().TableName;
                    string queryString = $@"
                    select * from {tableName}
                    where node_id = ?
                    and upload_id = ?";
                    var queryArgs = new List<object> { nodeId, uploadId };
                    // The status clause and its argument are added together, so placeholders and
                    // values stay in step. With a status filter the query has three placeholders
                    // and three values; without it, two of each.
                    if (status.HasValue) {
                        queryString += " and status = ?";
                        queryArgs.Add(status.Value);
                    }

                    // Query returns a List, which is wrapped as read-only before it leaves the
                    // Read callback.
                    return conn.Query<MultipartUploadRecord>(
                        queryString, queryArgs.ToArray()).AsReadOnly();
                });
            });
        }

        /// <summary>
        /// Node, upload and part id together form the key that SaveMultipartUploadRecord upserts
        /// on, so at most one row is expected. FirstOrDefault takes the first row if there are
        /// several, and returns null if there are none.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public MultipartUploadRecord GetSpecificPart(string nodeId, string uploadId, int partId) {
            if (nodeId == null) {
                throw new ArgumentNullException(nameof(nodeId));
            }

            if (uploadId == null) {
                throw new ArgumentNullException(nameof(uploadId));
            }

            // Returns null when no part matches or when the read throws.
            return Safe($"GetSpecificPart", () =>
                Read(conn => conn.Table<MultipartUploadRecord>()
                                 .Where(x => x.NodeId == nodeId && x.UploadId == uploadId && x.PartId == partId)
                                 .FirstOrDefault()));
        }

        /// <summary>
        /// Upserts one part, keyed on NodeId, UploadId and PartId. The declared return type allows
        /// null, but the local bool means the caller always gets true or false.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public bool? SaveMultipartUploadRecord(MultipartUploadRecord record) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // Assigning to a plain bool means a failure swallowed by Safe comes back as false,
            // never as null.
            bool committed = Safe($"SaveMultipartUploadRecord", () => {
                // The existence lookup and the insert or update run in the same TransactionWrite
                // callback on one connection, one after the other.
                var transaction = TransactionWrite(conn => {
                    MultipartUploadRecord existingOne = conn.Table<MultipartUploadRecord>()
                                      .Where(x => record.NodeId == x.NodeId
                                                  && record.UploadId == x.UploadId
                                                  && record.PartId == x.PartId).FirstOrDefault();

                    int result;
                    if (existingOne != null) {
                        // The caller's record is changed in place: its Id becomes the stored row's
                        // Id. Update finds the row to overwrite by primary key, so without this it
                        // would look for the incoming record's own Id instead.
                        record.Id = existingOne.Id;
                        result = conn.Update(record);
                    } else {
                        result = conn.Insert(record);
                    }

                    // True only when exactly one row was inserted or updated. Any other count is
                    // reported as false, exactly like a failure swallowed by Safe.
                    return result == 1;
                });

                return transaction;
            });

            return committed;
        }

        /// <summary>
        /// As with SaveMultipartUploadRecord, the value is never null. A delete that throws becomes
        /// false through Safe, and a delete that matches nothing also gives false.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public bool? DeleteMultipartUploadRecord(MultipartUploadRecord record) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            bool committed = Safe($"DeleteMultipartUploadRecord", () => {
                var transaction = TransactionWrite(conn => {
                    // Deletes by the record's primary key, so a record whose Id does not match a
                    // stored row removes nothing and returns false.
                    return conn.Delete(record) == 1;
                });

                return transaction;
            });

            return committed;
        }

        /// <summary>
        /// Removes every stored part of one upload. The result is null only if the write throws.
        /// Otherwise it is the count reported by the TableQuery delete, where zero means the upload
        /// had no parts.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public int? DeleteAllParts(string nodeId, string uploadId) {
            if (nodeId == null) {
                throw new ArgumentNullException(nameof(nodeId));
            }

            if (uploadId == null) {
                throw new ArgumentNullException(nameof(uploadId));
            }

            // Returns the number of deleted parts, or null if the write threw.
            return Safe($"DeleteAllParts", () => {
                // The Where is turned into a single DELETE that carries both conditions, and the
                // returned number of removed rows is passed straight back.
                var sucessRecords =  TransactionWrite(conn => {
                    return conn.Table<MultipartUploadRecord>()
                        .Where(x => x.NodeId == nodeId && x.UploadId == uploadId)
                        .Delete();
                });

                return sucessRecords;
            });
        }

        private int? DeleteObsoleteParts() {
            // Removes every part whose upload_id no longer appears on any upload row. The IS NOT
            // NULL filter is needed because NOT IN against a list that contains NULL never
            // matches, which would delete nothing.
            return TransactionWrite(conn => {
                // Both table names come from the ORM mappings, so this raw SQL stays tied to the
                // mapped tables rather than to literal names.
                TableMapping multiPartTableName = conn.GetMapping<MultipartUploadRecord>();
                TableMapping uploadTableName = conn.GetMapping<UploadRecord>();
                return conn.Execute($@"
                        DELETE FROM {multiPartTableName.TableName} WHERE upload_id NOT IN (SELECT upload_id FROM {uploadTableName.TableName} WHERE upload_id IS NOT NULL)
                     ");
            });
        }

        /// <summary>
        /// Read-only counterpart of DeleteObsoleteParts. It acts as the gate:
        /// TryDeleteObsoleteParts runs the delete only when this count is above LimitObsoleteParts.
        /// </summary>
        private int CountObsoleteParts() {
            return Read(conn => {
                // Loads every non-null upload id into memory and counts the parts that match none
                // of them. It mirrors the NOT IN condition used by DeleteObsoleteParts.
                List<string> notUploadedItemsIds = conn.Table<UploadRecord>()
                    .Where(x => x.UploadId != null)
                    .Select(x => x.UploadId).ToList();

                int countResult =  conn.Table<MultipartUploadRecord>()
                    .Count(x => !notUploadedItemsIds.Contains(x.UploadId));

                return countResult;
            });
        }

        /// <summary>
        /// Background task will call this method to delete any multipart records that are no longer
        /// needed, because the main upload record has been finalized and deleted
        /// </summary>
        public int? TryDeleteObsoleteParts() {
            try {
                // Example: with 221 orphaned parts the delete runs; with 220 or fewer, the method
                // returns 0 and writes nothing. Counting and deleting are separate calls, so the
                // delete removes whatever is orphaned at the moment it runs, not the exact number
                // counted.
                int numberOfObsoleteParts = CountObsoleteParts();
                if (numberOfObsoleteParts > LimitObsoleteParts) {
                    int? numberOfRowsDeleted = DeleteObsoleteParts();
                    // A successful pass resets the consecutive locked-error count.
                    _countDatabaseLockedErrors = 0;
                    // May be null, because DeleteObsoleteParts passes on the int? from
                    // TransactionWrite unchanged.
                    return numberOfRowsDeleted;
                }

                // Returned without touching _countDatabaseLockedErrors. Locked failures therefore
                // keep adding up across passes that find too few orphaned parts to delete; only a
                // pass that actually deletes clears the counter.
                return 0;
            } catch (Exception e) {
                // Every exception, locked or not, first adds one MultipartException metric with
                // this method's name as the action pivot. This is the same metric Safe records for
                // the other part operations.
                App.AddHealthMetricWithDimensions(HealthMetrics.DesktopDatabase.MultipartException, 1, new Dictionary<Enum, object> {
                    {Pivots.DatabaseActionName.DatabaseActionName, nameof(TryDeleteObsoleteParts)}
                });
                // A locked or busy database is expected while other work holds the file. It is
                // absorbed quietly until MaxCountDatabaseLockedErrors consecutive hits, then one
                // Database crash log with restart is written. The fifth such crash also writes an
                // App crash log first.
                if (IsDatabaseLockedException(e)) {
                    // Worked numbers: 5,760 consecutive locked failures produce one Database crash
                    // log and set the counter back to 0. Five such cycles, 28,800 locked failures
                    // with no deletion pass in between, also bring the App crash log.
                    _countDatabaseLockedErrors++;
                    if (_countDatabaseLockedErrors >= MaxCountDatabaseLockedErrors) {
                        _countCrashes++;
                        _countDatabaseLockedErrors = 0;
                        // Only threshold hits are written to the error log. The 5,759 locked
                        // failures before each hit leave nothing but the metric.
                        App.Logger.Error($"{nameof(TryDeleteObsoleteParts)} - Exception occurred: {e}");
                        if (_countCrashes >= MaxCrashesAllowed) {
                            // Written before the Database crash log, so from the fifth threshold
                            // hit onward both crash logs go out on the same call.
                            App.WriteCrashLog(HealthMetrics.Crash.App, e, nameof(TryDeleteObsoleteParts), CrashSetting.RestartApp);
                        }
                        App.WriteCrashLog(HealthMetrics.Crash.Database, e, nameof(TryDeleteObsoleteParts), CrashSetting.RestartApp);
                    }
                    // A locked error that is still below the threshold returns 0 and is never
                    // logged.
                    return 0;
                }
                // Any exception that is not a locked or busy error is logged and written as a
                // Database crash log with no action name and no crash setting. It then falls
                // through to the final return 0.
                App.Logger.Error($"{nameof(TryDeleteObsoleteParts)} - Exception occurred: {e}");
                App.WriteCrashLog(HealthMetrics.Crash.Database, e, null, null);
            }
            // Callers see 0 for nothing to delete, for a locked failure and for any other failure.
            // Only a deletion pass returns a real row count, or null.
            return 0;
        }
        /// <summary>
        /// Logs, records a metric and returns default(T) on any exception. For reference types that
        /// means null, for bool false and for int 0, so callers cannot tell a failure apart from
        /// "nothing found".
        /// </summary>
        private static T Safe<T>(string actionName, Func<T> action) {
            try {
                // Only exceptions thrown by the action are caught here. Argument checks that
                // callers perform before calling Safe still throw to their own callers.
                return action();
            } catch (Exception e) {
                App.Logger.Error($"[{actionName}] - Exception occurred: {e}");
                App.AddHealthMetricWithDimensions(HealthMetrics.DesktopDatabase.MultipartException, 1, new Dictionary<Enum, object> {
                    {Pivots.DatabaseActionName.DatabaseActionName, actionName}
                });
                return default;
            }
        }

        private static bool IsDatabaseLockedException(Exception ex) {
            // Only failures wrapped in DatabaseRetryFailedException count as locked errors. Busy
            // is compared exactly, while Locked is tested as a flag so that extended result codes
            // still match.
            if (ex is DatabaseRetryFailedException {InnerException: SQLiteException sqliteException}) {
                return sqliteException.Result == SQLite3.Result.Busy || sqliteException.Result.HasFlag(SQLite3.Result.Locked);
            }
            return false;
        }

        /// <summary>
        /// Counts upload rows only; the backup table is not consulted. The count goes through
        /// CountAll with one status, one error code and one retry reason as filters.
        /// </summary>
        public int CountFileNameConflicts(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // A conflict is an Errored upload with FileConflict that is still waiting on an Error
            // retry reason. Once resolved, the retry reason changes, so the record no longer
            // counts.
            return CountAll(scheduleId,
                            transferStatus: new[] { TransferStatus.Errored },
                            transferError: TransferError.FileConflict,
                            retryReason: RetryReason.Error);
        }

        /// <summary>
        /// Moves every unresolved name-conflict row of a schedule to the status and retry reason
        /// chosen by the user. Returns the number of upload rows changed, and the backup table is
        /// updated in the same write.
        /// </summary>
        public int ResolveNameConflictsForSchedule(string scheduleId, ConflictResolution conflictResolution) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // None has no mapping to a status, so it is rejected before any write happens.
            if (conflictResolution == ConflictResolution.None) {
                throw new ArgumentException("Cannot choose None as a resolution strategy.");
            }

            // Both values come from the same ConflictResolution. Ignore gives Skipped with reason
            // None; SaveAsNew gives Waiting with NameConflictSaveAsNew; Replace gives Waiting with
            // NameConflictReplace.
            TransferStatus newStatus = TransferStatusForConflictResolution(conflictResolution);
            RetryReason newRetryReason = RetryReasonForConflictResolution(conflictResolution);
            // One timestamp is taken before the write, so every changed row in both tables gets
            // the same status_changed value.
            var now = DateTimeOffset.Now;

            // The backup table is updated before uploads inside one Write callback. Both
            // statements use the same four WHERE values, so they select rows in the same conflict
            // state.
            int updatedRows = Write(conn => {
                string backupQuery = @"UPDATE backup
                        SET
                            status = ?, status_changed = ?,
                            retry_reason = ?
                        WHERE
                            schedule_id = ? AND status = ? AND error_code = ? AND retry_reason = ?
                    ";
                // The backup table has no retry counters, so only status and reason are copied to
                // it.
                int backupRows = conn.Execute(backupQuery, newStatus, now, newRetryReason, scheduleId,
                                              TransferStatus.Errored, TransferError.FileConflict, RetryReason.Error);

                // Retry bookkeeping is cleared so the re-queued upload starts a fresh retry cycle
                // instead of inheriting the backoff of the conflict error.
                string uploadsQuery = @"UPDATE uploads
                        SET
                            status = ?, status_changed = ?,
                            retry_reason = ?, next_retry = null, retries = 0, retry_timer_start = null
                        WHERE
                            schedule_id = ? AND status = ? AND error_code = ? AND retry_reason = ?";
                // Arguments follow placeholder order: new status, time and reason for SET, then
                // schedule, Errored, FileConflict and Error for WHERE. Example: Replace on a
                // schedule with three conflicts gives three uploads rows at Waiting with
                // NameConflictReplace and retries 0.
                int uploadRows = conn.Execute(uploadsQuery, newStatus, now, newRetryReason, scheduleId,
                                              TransferStatus.Errored, TransferError.FileConflict, RetryReason.Error);

                // The two tables should match one to one. A mismatch is only logged, and the write
                // is still kept.
                if (uploadRows != backupRows) {
                    _logger.Warning("Number of records for schedule {ScheduleId} do not match. Backups {BackupRows}, uploads {UploadRows}",
                                    scheduleId, backupRows, uploadRows);
                }

                // Only the uploads count is returned, even when the backup statement changed a
                // different number of rows.
                return uploadRows;
            });

            // Backup views are told to re-query only when something actually changed.
            if (updatedRows > 0) {
                // Published after Write has returned, outside its callback, so the backup change
                // has already been written when listeners re-query.
                _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
            }

            return updatedRows;
        }

        /// <summary>
        /// Mirrors RetryReasonForConflictResolution case for case. Both are called before Write, so
        /// a ConflictResolution value missing from either switch throws ArgumentOutOfRangeException
        /// before anything is written.
        /// </summary>
        private TransferStatus TransferStatusForConflictResolution(ConflictResolution conflictResolution) {
            switch (conflictResolution) {
                case ConflictResolution.None:
                    throw new ArgumentException("None is not a valid conflict resolution.");
                // Ignore marks the item Skipped. SaveAsNew and Replace put it back to Waiting, and
                // the retry reason tells the uploader which way to resolve the name.
                case ConflictResolution.Ignore:
                    return TransferStatus.Skipped;
                case ConflictResolution.SaveAsNew:
                case ConflictResolution.Replace:
                    return TransferStatus.Waiting;
                default:
                    throw new ArgumentOutOfRangeException(nameof(conflictResolution), conflictResolution, null);
            }
        }

        /// <summary>
        /// Paired with TransferStatusForConflictResolution. Ignore clears the retry reason to None,
        /// so the resulting Skipped row no longer matches the retry_reason = Error filter used by
        /// CountFileNameConflicts.
        /// </summary>
        private RetryReason RetryReasonForConflictResolution(ConflictResolution conflictResolution) {
            switch (conflictResolution) {
                case ConflictResolution.None:
                    throw new ArgumentException("None is not a valid conflict resolution.");
                case ConflictResolution.Ignore:
                    return RetryReason.None;
                case ConflictResolution.SaveAsNew:
                    return RetryReason.NameConflictSaveAsNew;
                case ConflictResolution.Replace:
                    return RetryReason.NameConflictReplace;
                default:
                    throw new ArgumentOutOfRangeException(nameof(conflictResolution), conflictResolution, null);
            }
        }

        /// <summary>
        /// Builds one aggregate row per (schedule_id, content_type). Status values are written into
        /// the SQL as integer literals, so the text depends on the enum's numeric values.
        /// </summary>
        private string GenerateGlobalStatsQueryWithMultipart() {
            // Read from settings each time the query is built and written into the SQL text as a
            // number. A changed multipart minimum therefore applies from the next stats call.
            long multipartMinSize = _appSettings.MultipartUploadMinSizeInBytes;
            // "In progress" includes Retrying and both completing states, not only Processing.
            string inProgressStatuses = $"{(int) TransferStatus.Processing}, {(int) TransferStatus.Retrying}, {(int) TransferStatus.MultipartUploadCompleting}, {(int) TransferStatus.Completing}";
            // Only these three statuses count as completed. Canceled and Errored have their own
            // columns. Rows in IgnoredDueToPotentialConflictWithiOSUploads or None fall into none
            // of the count columns.
            string completedStatuses = $"{(int) TransferStatus.Completed}, {(int) TransferStatus.Ignored}, {(int) TransferStatus.Skipped}";
            // Example with a 10 MB multipart minimum: a queued 8 MB file adds 8 MB to
            // SimpleUploadQueuedBytes and to QueuedBytes. A queued 30 MB file with no parts adds
            // 30 MB to MultipartUploadQueuedBytes instead, and still adds 30 MB to QueuedBytes.
            int waiting = (int) TransferStatus.Waiting;
            // A suspended reason, not a status. It splits Waiting rows between the queued and
            // suspended columns.
            int paused = (int) UploadSuspendedReason.SchedulePaused;
            int canceled = (int) TransferStatus.Canceled;
            int errored = (int) TransferStatus.Errored;
            // With the simplification experiment on, deferred Waiting uploads leave the queued
            // totals and are counted as suspended instead. The two fragments must be switched on
            // and off together, or rows are counted twice or lost.
            string excludeDeferred = EnableCXUploadSimplification ? $"AND u.retry_reason <> {(int) RetryReason.DeferredUploads}" : "";
            // Example with the experiment on: a Waiting row with reason DeferredUploads and no
            // suspended reason is kept out of QueuedCount by excludeDeferred and added to
            // SuspendedCount by includeDeferred. With the experiment off, both fragments are empty
            // and the same row is queued.
            string includeDeferred = EnableCXUploadSimplification ? $"OR u.retry_reason = {(int) RetryReason.DeferredUploads}" : "";

            // Queued bytes are split at MultipartUploadMinSize. For a multipart file that already
            // has parts, only the parts still in progress or waiting are counted. Example: a 100
            // MB file with 40 MB of finished parts adds 60 MB. If every part is finished, the
            // inner SUM is NULL and the file adds nothing.
            return $@"
            SELECT
                u.schedule_id AS ScheduleId,
                u.content_type AS ContentType,

                -- Not Multipart Upload Queued Bytes
                SUM(
                    CASE
                        WHEN (u.status IN ({inProgressStatuses})
                              OR (u.status = {waiting} AND u.suspended_reason <> {paused} {excludeDeferred}))
                             AND u.size < {multipartMinSize}
                        THEN u.size
                        ELSE 0
                    END
                ) AS SimpleUploadQueuedBytes,

                -- Multipart Upload Queued Bytes
                SUM(
                    CASE
                        WHEN (u.status IN ({inProgressStatuses})
                            OR (u.status = {waiting} AND u.suspended_reason <> {paused} {excludeDeferred}))
                            AND u.size >= {multipartMinSize}
                        THEN
                            CASE
                                -- If there are upload parts, use their sum
                                WHEN EXISTS (
                                    SELECT 1 FROM upload_parts p WHERE p.upload_id = u.upload_id
                                )
                                THEN (
                                    SELECT SUM(p.size)
                                    FROM upload_parts p
                                    WHERE p.upload_id = u.upload_id AND (p.status IN ({inProgressStatuses})
                                                                    OR (p.status = {waiting}))
                                )
                                -- If no parts exist, use the full file size from the upload record
                                ELSE u.size
                            END
                        ELSE 0
                    END
                ) AS MultipartUploadQueuedBytes,

                -- In Progress
                SUM(CASE WHEN u.status IN ({inProgressStatuses}) THEN 1 ELSE 0 END) AS InProgressCount,
                SUM(CASE WHEN u.status IN ({inProgressStatuses}) THEN u.size ELSE 0 END) AS InProgressBytes,

                -- Queued
                SUM(CASE WHEN u.status = {waiting} AND u.suspended_reason <> {paused} {excludeDeferred} THEN 1 ELSE 0 END) AS QueuedCount,
                SUM(CASE WHEN u.status = {waiting} AND u.suspended_reason <> {paused} {excludeDeferred} THEN u.size ELSE 0 END) AS QueuedBytes,

                -- Completed
                SUM(CASE WHEN u.status IN ({completedStatuses}) THEN 1 ELSE 0 END) AS CompletedCount,
                SUM(CASE WHEN u.status IN ({completedStatuses}) THEN u.size ELSE 0 END) AS CompletedBytes,

                -- Suspended
                SUM(CASE WHEN u.status = {waiting} AND (u.suspended_reason = {paused} {includeDeferred}) THEN 1 ELSE 0 END) AS SuspendedCount,
                SUM(CASE WHEN u.status = {waiting} AND (u.suspended_reason = {paused} {includeDeferred}) THEN u.size ELSE 0 END) AS SuspendedBytes,

                -- Canceled
                SUM(CASE WHEN u.status = {canceled} THEN 1 ELSE 0 END) AS CanceledCount,
                SUM(CASE WHEN u.status = {canceled} THEN u.size ELSE 0 END) AS CanceledBytes,

                -- Failed
                SUM(CASE WHEN u.status = {errored} THEN 1 ELSE 0 END) AS FailedCount,
                SUM(CASE WHEN u.status = {errored} THEN u.size ELSE 0 END) AS FailedBytes

            FROM uploads u
            GROUP BY u.schedule_id, u.content_type;

            ";
        }

        /// <summary>
        /// Read-only mapping of the old schedules table inside uploads.db. It is used only by
        /// migration 14 to copy schedules out to the schedules database.
        /// </summary>
        [Table("schedules")]
        private sealed class LegacyScheduleRecord {
            /// <summary>
            /// Column names match the schedules table as rebuilt by migration 7 (id and paused),
            /// plus created_date, which migration 12 added with a default. Migration 14 reads these
            /// rows before dropping the table.
            /// </summary>
            [Column("created_date")]
            public DateTimeOffset CreatedDate { get; set; }

            [Column("id"), PrimaryKey]
            public string ScheduleId { get; set; }

            /// <summary>
            /// The two Indexed attributes share a name and carry orders 1 and 2. Together they
            /// describe the unique pair (local_path, drive_identifier) that migrations 6 and 7
            /// created as UIX_schedule_record.
            /// </summary>
            [Column("local_path"), Indexed(Name = "UIX_schedule_record", Order = 1, Unique = true)]
            public string LocalPath { get; set; }

            [Column("destination_node_id")]
            public string DestinationNodeId { get; set; }

            [Column("interval")]
            public string Interval { get; set; }

            [Column("last_scan_time")]
            public DateTimeOffset LastScanTime { get; set; }

            [Column("content_filter")]
            public ContentFilter ContentFilter { get; set; }

            [Column("error_code")]
            public ScheduleError ErrorCode { get; set; }

            [Column("paused")]
            public bool IsPaused { get; set; }

            [Column("dedupe_photos_videos")]
            public DeduplicateOptions DeduplicateOptions { get; set; }

            [Column("drive_identifier"), Indexed(Name = "UIX_schedule_record", Order = 2, Unique = true)]
            public string DriveIdentifier { get; set; }

            /// <summary>
            /// Two records are equal when their ids match, whatever their paths, destinations or
            /// settings.
            /// </summary>
            public override bool Equals([JetBrains.Annotations.CanBeNull] object obj) {
                return obj is LegacyScheduleRecord record && ScheduleId == record.ScheduleId;
            }

            public override int GetHashCode() {
                // Hash is based only on ScheduleId, to match Equals.
                return -757807383 + EqualityComparer<string>.Default.GetHashCode(ScheduleId);
            }

            /// <summary>
            /// Shows path, destination and error code only; the schedule id is not part of the
            /// text.
            /// </summary>
            public override string ToString() {
                return $"BackupRecord: path={LocalPath} | destination={DestinationNodeId} | error={ErrorCode}";
            }
        }

        /// <summary>
        /// Backoff settings are read through getters on every call, so changes to app settings take
        /// effect without rebuilding the strategies.
        /// </summary>
        private int _waitForResumeCompletionMinRetriesBeforeBackoff => _appSettings.ResumableCompletionMinRetriesBeforeBackOff;
        private TimeSpan _waitForResumeCompletionMinBackoff => TimeSpan.FromSeconds(_appSettings.ResumableCompletionManualUploadMinBackOffInSeconds);
        private TimeSpan _waitForResumeCompletionMaxBackoff => TimeSpan.FromSeconds(_appSettings.ResumableCompletionManualUploadMaxBackOffInSeconds);
        /// <summary>
        /// The pending-node strategy has its own minimum retry count and bounds, separate from the
        /// resumable-completion ones. UpdateStatus picks one of the two strategies for Completing
        /// by the retry reason it is given.
        /// </summary>
        private int _pendingNodeNeedsCompletionMinRetriesBeforeBackoff => _appSettings.PendingNodeNeedsCompletionMinRetriesBeforeBackoff;
        private TimeSpan _pendingNodeNeedsCompletionMinBackoff => TimeSpan.FromSeconds(_appSettings.PendingNodeNeedsCompletionMinBackoffInSeconds);
        private TimeSpan _pendingNodeNeedsCompletionMaxBackoff => TimeSpan.FromSeconds(_appSettings.PendingNodeNeedsCompletionMaxBackoffInSeconds);

        /// <summary>
        /// Besides feeding the backoff getters, settings are read directly for retry ceilings, the
        /// file size threshold, the service backoff cap and the multipart minimum in the stats
        /// query.
        /// </summary>
        private readonly IAppSettings _appSettings;

        /// <summary>
        /// _eventService carries upload-list events such as deletions and requery hints.
        /// _transferEventService carries one UploadStatusEvent per changed row. _backupEventService
        /// carries backup table commits, deletions and requery hints.
        /// </summary>
        private readonly IEventService _eventService;
        private readonly ITransferEventService _transferEventService;
        private readonly IBackupEventService _backupEventService;
        /// <summary>
        /// Used only to look up the root node when a destination predicate is built.
        /// </summary>
        private readonly INodeService _nodeService;
        /// <summary>
        /// Reached through TryInvoke with a null check in CleanupBackupAndUploadsTable, which then
        /// returns 0 without touching either table.
        /// </summary>
        private readonly Mutable<ISchedulesManager> _schedulesManager;
        /// <summary>
        /// Supplies the current time for retry timers, next-retry times and the filterRetries and
        /// one-year cutoffs. Several other timestamps in this class take DateTimeOffset.Now
        /// directly instead.
        /// </summary>
        private readonly IClock _clock;
        private readonly ILogger _logger;
        /// <summary>
        /// Used by UpdateStatus for Completing whenever the retry reason is not
        /// PendingNodeCompleting.
        /// </summary>
        private readonly ExponentialBackoffStrategy _waitForResumeCompletionBackoffStrategy;
        private readonly ExponentialBackoffStrategy _pendingNodeNeedsCompletionBackoffStrategy;
        /// <summary>
        /// One instance serves three purposes: Retrying backoff when EnableUploaderUpdate is on,
        /// the manual-retry overlap test, and turning retry counts into retry-period indexes for
        /// reliability metrics.
        /// </summary>
        private readonly ExponentialPeriodicBackoffStrategy _exponentialPeriodicBackoffStrategy;
        private readonly IHealthMetricService _healthMetricService;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;

        private bool EnableCXUploadSimplification { get ; }
        /// <summary>
        /// Evaluated on every use, so the experiment can switch between calls.
        /// EnableCXUploadSimplification, by contrast, is fixed when the object is constructed.
        /// </summary>
        private bool EnableUploaderUpdate => _remoteExperimentHelper.GetTreatment(_appSettings.EnableUploaderUpdate) == "T1";

        /// <summary>
        /// Retry ceiling under the periodic strategy: number of retry periods × attempts per
        /// period.
        /// </summary>
        private int ManualUploadMaxPeriodicRetries => ExponentialPeriodicBackoffStrategy.MaxRetries * _exponentialPeriodicBackoffStrategy.MaxAttemptsPerRetry;

        public ManualUploadDatabase(
            IAppSettings appSettings,
            IAppInfo appInfo,
            ICustomerInfo customerInfo,
            IEventService eventService,
            ITransferEventService transferEventService,
            IBackupEventService backupEventService,
            INodeService nodeService,
            Mutable<ISchedulesManager> schedulesManager,
            IHealthMetricService healthMetricService,
            IClock clock,
            ILogger logger,
            IRemoteExperimentHelper remoteExperimentHelper,
            string databasePath = null) {

            // appInfo and customerInfo are used only in this constructor, to build the database
            // path and for Init. They are not stored in fields.
            if (appInfo == null) {
                throw new ArgumentNullException(nameof(appInfo));
            }

            if (customerInfo == null) {
                throw new ArgumentNullException(nameof(customerInfo));
            }

            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _transferEventService = transferEventService ?? throw new ArgumentNullException(nameof(transferEventService));
            _backupEventService = backupEventService ?? throw new ArgumentNullException(nameof(backupEventService));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _schedulesManager = schedulesManager ?? throw new ArgumentNullException(nameof(schedulesManager));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
            _remoteExperimentHelper = remoteExperimentHelper ?? throw new ArgumentNullException(nameof(remoteExperimentHelper));
            // Read once here, so the stats query keeps this treatment for the lifetime of the
            // object.
            EnableCXUploadSimplification = remoteExperimentHelper.GetTreatment(appSettings.EnableCXUploadSimplification) == "T1";
            // Each strategy gets lambdas rather than values, so the getters above are evaluated
            // again at every backoff calculation.
            _waitForResumeCompletionBackoffStrategy = new ExponentialBackoffStrategy(
                () => _waitForResumeCompletionMinRetriesBeforeBackoff,
                () => _waitForResumeCompletionMinBackoff,
                () => _waitForResumeCompletionMaxBackoff);
            _pendingNodeNeedsCompletionBackoffStrategy = new ExponentialBackoffStrategy(
                () => _pendingNodeNeedsCompletionMinRetriesBeforeBackoff,
                () => _pendingNodeNeedsCompletionMinBackoff,
                () => _pendingNodeNeedsCompletionMaxBackoff);

            // Built from the settings object itself rather than from lambdas.
            _exponentialPeriodicBackoffStrategy = new ExponentialPeriodicBackoffStrategy(appSettings);

            // If no path is given, a per-customer file is used under the app's database folder.
            if (string.IsNullOrWhiteSpace(databasePath)) {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customerInfo.GetCustomerDatabaseFileName(DatabaseName));
            }

            // The in-memory database has no folder, so only a real file path gets its parent
            // directory created.
            if (databasePath != InMemoryDatabase) {
                Directory.GetParent(databasePath).Create();
            }

            // Opened read-write and created if missing. Every other member of the class reaches
            // the file through the Read, Write and TransactionWrite helpers of the base type.
            Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        /// <summary>
        /// Must equal the version returned by the last migration case. Migrations run one version
        /// at a time until they reach this number.
        /// </summary>
        protected override int LatestDatabaseVersion => 20;

        /// <summary>
        /// Each case moves one version forward and returns the next number from its callback; case
        /// 0 is the only jump. There is no default case, so a fromVersion outside 0 to 19 runs
        /// nothing here.
        /// </summary>
        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate) {
            switch (fromVersion) {
                case 0:
                    // A new database creates the current tables from the mappings and jumps
                    // straight to the latest version, skipping the step-by-step migrations.
                    migrate(conn => {
                        conn.CreateTable<UploadRecord>();
                        conn.CreateTable<SettingRecord>();
                        conn.CreateTable<AutoSaveRecord>();
                        conn.CreateTable<MultipartUploadRecord>();
                        return LatestDatabaseVersion;
                    });
                    break;
                case 1:
                    migrate(conn => {
                        // A column added with alter table and no default starts as NULL on every
                        // existing row.
                        string sql = $"alter table {conn.GetMapping<UploadRecord>().TableName} add column destination_node_id varchar";
                        conn.Execute(sql);
                        return 2;
                    });
                    break;
                case 2:
                    migrate(conn => {
                        string tableName = conn.GetMapping<UploadRecord>().TableName;
                        // The update remaps one stored error code value to another. It runs after
                        // the three columns are added, within the same callback.
                        string[] alterTableSql = {
                            $"alter table {tableName} add column local_id varchar",
                            $"alter table {tableName} add column upload_type integer",
                            $"alter table {tableName} add column photo_library_path varchar",
                            $"update {tableName} set error_code = 1 where error_code = 240"
                        };
                        foreach (string sql in alterTableSql) {
                            conn.Execute(sql);
                        }
                        return 3;
                    });
                    break;
                case 3:
                    migrate(conn => {
                        string tableName = conn.GetMapping<UploadRecord>().TableName;
                        // Times in this schema are stored as bigint ticks.
                        // SetNextUploadTimeForSchedule later writes Ticks into next_retry
                        // directly.
                        conn.Execute($"alter table {tableName} add column next_retry bigint");
                        conn.Execute($"alter table {tableName} add column retry_reason integer");
                        return 4;
                    });
                    break;
                case 4:
                    migrate(conn => {
                        conn.Execute("alter table uploads add column local_id_created bigint");
                        // Rows that already have a local id get the migration time as their
                        // creation time.
                        conn.Execute("update uploads set local_id_created = ? where local_id is not null", DateTimeOffset.Now);
                        return 5;
                    });
                    break;
                case 5:
                    migrate(conn => {
                        // retry_timer_start is set by UpdateStatus when a retry or completing wait
                        // begins, and is cleared by most reset paths.
                        conn.Execute("alter table uploads add column retry_timer_start bigint");
                        return 6;
                    });
                    break;
                case 6:
                    migrate(conn => {
                        // Creates the first schedules and backup tables, adds scheduling columns
                        // to uploads and renumbers stored types, all within one step that returns
                        // 7.
                        string uploadsTable = conn.GetMapping<UploadRecord>().TableName;

                        // Schedules table
                        conn.Execute(@"
CREATE TABLE schedules (
    schedule_id          varchar PRIMARY KEY NOT NULL,
    local_path           varchar,
    destination_node_id  varchar,
    interval             varchar,
    last_scan_time       bigint,
    content_filter       integer,
    error_code           integer,
    is_paused            integer,
    dedupe_photos_videos integer,
    drive_identifier     varchar
);");

                        // Backup table
                        conn.Execute(@"
CREATE TABLE backup (
    id                   integer PRIMARY KEY AUTOINCREMENT NOT NULL,
    schedule_path        varchar,
    relative_path        varchar,
    node_id              varchar,
    local_name           varchar,
    cloud_name           varchar,
    relative_parent_path varchar,
    file_id              varchar,
    modified_date        bigint,
    size                 integer,
    status               integer,
    status_changed       bigint,
    error_code           integer,
    target_type          integer,
    version              integer,
    node_parents         varchar,
    content_version      integer,
    schedule_id          varchar,
    last_scan_time       bigint
);");

                        // Upload table
                        conn.Execute($"alter table {uploadsTable} add column schedule_id varchar default ManualUpload");
                        // The following steps assume the schema as it stands at version 6. Each
                        // later case depends on the result of the previous one.
                        conn.Execute($"alter table {uploadsTable} add column is_suspended integer default 0");
                        // Every stored type value is shifted up by one to match the renumbered
                        // enum. Running this step twice would shift the values again.
                        conn.Execute($"update {uploadsTable} set type = type + 1");
                        // Keeps one row per (path, destination) before the unique index
                        // UIX_upload_record is created. Otherwise duplicates would make the index
                        // creation fail.
                        conn.Execute($@"delete from {uploadsTable} where id not in " +
                                     $"(select id from {uploadsTable} group by path, destination_node_id having max(status_changed))");
                        // The old IX_path index is dropped and replaced by IX_uploads_path,
                        // created on the next line.
                        conn.Execute($"drop index if exists IX_path");
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_path on uploads(path)");
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_schedule_id on uploads(schedule_id)");
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_status on uploads(status)");
                        // This unique key (path, destination_node_id, schedule_id) is the same
                        // triple InternalSaveUploadRecord looks up before deciding between insert
                        // and update.
                        conn.Execute($"create unique index IF NOT EXISTS UIX_upload_record on uploads(path, destination_node_id, schedule_id)");
                        conn.Execute("create unique index IF NOT EXISTS UIX_schedule_record on schedules(local_path,drive_identifier)");
                        // Unique (schedule_path, relative_path, schedule_id) on backup. This is
                        // the triple InternalSaveAutoSaveRecord checks before choosing insert or
                        // update.
                        conn.Execute("create unique index IF NOT EXISTS UIX_autosave_record on backup(schedule_path,relative_path,schedule_id)");
                        conn.Execute($"create index IF NOT EXISTS IX_relative_parent_path on backup(relative_parent_path)");

                        return 7;
                    });
                    break;
                case 7:
                    migrate(conn => {
                        conn.Execute(@"
CREATE TABLE new_uploads (
    id                  integer PRIMARY KEY AUTOINCREMENT NOT NULL,
    type                integer,
    path                varchar,
    upload_root         varchar,
    photo_library_path  varchar,
    created_date        bigint,
    modified_date       bigint,
    added               bigint,
    size                integer,
    status              integer,
    status_changed      bigint,
    retries             integer,
    next_retry          bigint,
    retry_reason        integer,
    error_code          integer,
    destination_node_id varchar,
    local_id            varchar,
    local_id_created    bigint,
    upload_type         integer,
    retry_timer_start   bigint,
    schedule_id         varchar DEFAULT ManualUpload,
    suspended_reason    integer DEFAULT 0
);");
                        // The two lists are matched by position: is_suspended is copied into
                        // suspended_reason. SQLite could not rename columns here, so the table is
                        // rebuilt.
                        var oldFields = new[] {
                            "id",
                            "type",
                            "path",
                            "upload_root",
                            "photo_library_path",
                            "created_date",
                            "modified_date",
                            "added",
                            "size",
                            "status",
                            "status_changed",
                            "retries",
                            "next_retry",
                            "retry_reason",
                            "error_code",
                            "destination_node_id",
                            "local_id",
                            "local_id_created",
                            "upload_type",
                            "retry_timer_start",
                            "schedule_id",
                            "is_suspended"
                        };
                        var newFields = new[] {
                            "id",
                            "type",
                            "path",
                            "upload_root",
                            "photo_library_path",
                            "created_date",
                            "modified_date",
                            "added",
                            "size",
                            "status",
                            "status_changed",
                            "retries",
                            "next_retry",
                            "retry_reason",
                            "error_code",
                            "destination_node_id",
                            "local_id",
                            "local_id_created",
                            "upload_type",
                            "retry_timer_start",
                            "schedule_id",
                            "suspended_reason"
                        };
                        // Existing indexes are lost with the old table, so they are recreated
                        // after the rename.
                        conn.Execute($"insert into new_uploads({string.Join(",", newFields)}) select {string.Join(",", oldFields)} from uploads");
                        conn.Execute($"drop table if exists uploads");
                        conn.Execute($"alter table new_uploads rename to uploads");
                        // The table name for the recreated indexes comes from the UploadRecord
                        // mapping, which has to name the renamed uploads table for them to land
                        // there.
                        var uploadTableMapping = conn.GetMapping<UploadRecord>();
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_path on {uploadTableMapping.TableName}(path)");
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_schedule_id on {uploadTableMapping.TableName}(schedule_id)");
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_status on {uploadTableMapping.TableName}(status) ");
                        conn.Execute($"create unique index IF NOT EXISTS UIX_upload_record on {uploadTableMapping.TableName}(path, destination_node_id, schedule_id)");

                        conn.Execute(@"
CREATE TABLE new_schedules (
    id                   varchar PRIMARY KEY NOT NULL,
    local_path           varchar,
    destination_node_id  varchar,
    interval             varchar,
    last_scan_time       bigint,
    content_filter       integer,
    error_code           integer,
    paused               integer,
    dedupe_photos_videos integer,
    drive_identifier     varchar
);");
                        // Schedules are rebuilt the same way: schedule_id becomes id and is_paused
                        // becomes paused, matched by position.
                        var oldScheduleFields = new[] {
                            "schedule_id",
                            "local_path",
                            "destination_node_id",
                            "interval",
                            "last_scan_time",
                            "content_filter",
                            "error_code",
                            "is_paused",
                            "dedupe_photos_videos",
                            "drive_identifier"
                        };
                        var newScheduleFields = new[] {
                            "id",
                            "local_path",
                            "destination_node_id",
                            "interval",
                            "last_scan_time",
                            "content_filter",
                            "error_code",
                            "paused",
                            "dedupe_photos_videos",
                            "drive_identifier"
                        };
                        conn.Execute($"insert into new_schedules({string.Join(",", newScheduleFields)}) select {string.Join(",", oldScheduleFields)} from schedules");
                        conn.Execute($"drop table if exists schedules");
                        conn.Execute($"alter table new_schedules rename to schedules");
                        var scheduleTableMapping = conn.GetMapping<ScheduleRecord>();
                        conn.Execute($"create unique index IF NOT EXISTS UIX_schedule_record on {scheduleTableMapping.TableName}(local_path, drive_identifier)");
                        return 8;
                    });
                    break;
                case 8:
                    migrate(conn => {
                        // Convert all old Amazon Photos uploads to Manual Upload schedule
                        int renamedRecords = conn.Execute(@"
update uploads set
    upload_type = destination_node_id,
    destination_node_id = retry_reason,
    retries = 0,
    next_retry = null,
    retry_reason = 0,
    error_code = 0,
    local_id = null,
    local_id_created = null,
    retry_timer_start = null
where id not in (select id from uploads where CAST(upload_type as decimal) < 99)");

                        // After data migration, if there are bad records remaining in the database (because exception was thrown for some reason during data migration)
                        // we need to trigger a schema migration at next start up
                        if (renamedRecords > 0) {
                            App.AddBusinessMetric(BusinessMetrics.UploadMigrationFailedRenames);
                        }

                        // If bad rows are still present, or the rows no longer map to
                        // UploadRecord, the upload and backup tables are cleared. Every schedule's
                        // scan time is reset so that a rescan rebuilds them.
                        bool forceReCreate = false;
                        try {
                            // The query result is discarded. The call only checks that up to 100
                            // recent rows can still be read into UploadRecord; an
                            // ArgumentException from that mapping sets forceReCreate.
                            conn.Query<UploadRecord>("select * from uploads order by status_changed desc limit 100");
                            // Counts the same condition as the update above, again, after the
                            // update has run.
                            int records = conn.ExecuteScalar<int>("select count(*) from uploads where id not in (select id from uploads where CAST(upload_type as decimal) < 99)");
                            if (records > 0) {
                                forceReCreate = true;

                            }
                        } catch (ArgumentException) {
                            forceReCreate = true;
                        }

                        if (forceReCreate) {
                            // Both tables are emptied within the same callback, so neither keeps
                            // rows the other has lost.
                            conn.Execute("delete from uploads");
                            conn.Execute("delete from backup");
                            conn.Execute("update schedules set last_scan_time = ?", DateTimeOffset.MinValue);
                            App.AddBusinessMetric(BusinessMetrics.UploadMigrationFailedForceRecreate);
                        }

                        return 9;
                    });
                    break;
                case 9:
                    migrate(conn => {
                        // Errored uploads with NoResumeState go back to Waiting with a new local
                        // id.
                        conn.Execute("update uploads set local_id = null, status = ?, error_code = ? where status = ? and error_code = ?",
                            TransferStatus.Waiting,
                            TransferError.None,
                            TransferStatus.Errored,
                            TransferError.NoResumeState);
                        return 10;
                    });
                    break;
                case 10:
                    migrate(conn => {
                        // Reads the current column list once and checks names in memory. Running
                        // the step on a table that already has a column therefore adds nothing for
                        // it.
                        List<SQLiteConnection.ColumnInfo> uploadsTableInfo = conn.GetTableInfo("uploads");
                        // Columns are added only if missing, so this step also works on databases
                        // that already have them.
                        if (!uploadsTableInfo.Any(x => x.Name == "node_id")) {
                            conn.Execute("alter table uploads add column node_id varchar");
                        }

                        if (!uploadsTableInfo.Any(x => x.Name == "parent_id")) {
                            conn.Execute("alter table uploads add column parent_id varchar");
                        }

                        return 11;
                    });
                    break;
                case 11:
                    migrate(conn => {
                        // Indexes on suspended_reason and type support the filters used by GetAll
                        // and UpdateUploadSuspendReason.
                        conn.Execute("create index if not exists IX_upload_suspended on uploads(suspended_reason)");
                        conn.Execute("create index if not exists IX_upload_type on uploads(type)");
                        return 12;
                    });
                    break;
                case 12:
                    migrate(conn => {
                        // Schedules without an interval get the immediate interval expression.
                        // Existing schedules get the migration time as their created date.
                        conn.Execute("update schedules set interval = ? where interval is null", "ImmediateIntervalExpression");
                        // The default is the integer value of default(RetryReason), written into
                        // the DDL text.
                        conn.Execute($"alter table backup add column retry_reason integer default {(int) default(RetryReason)}");
                        // The default is a fixed number of UTC ticks computed when this step runs,
                        // so every schedule that existed at that moment shares the same created
                        // date.
                        conn.Execute($"alter table schedules add column created_date bigint default {DateTimeOffset.Now.UtcTicks}");
                        conn.Execute($"create index IF NOT EXISTS IX_backup_schedule_id on backup(schedule_id)");
                        return 13;
                    });
                    break;
                case 13:
                    migrate(conn => {
                        List<SQLiteConnection.ColumnInfo> uploadsTableInfo = conn.GetTableInfo("uploads");
                        if (!uploadsTableInfo.Any(x => x.Name == "edited_path")) {
                            conn.Execute("alter table uploads add column edited_path varchar");
                        }

                        return 14;
                    });
                    break;
                case 14:
                    // Schedule rows are copied into the separate schedules database through an
                    // ATTACH, replacing everything there, and then dropped from uploads.db. The
                    // query is lazy and is enumerated inside the attach callback, before the table
                    // is dropped.
                    migrate(conn => {

                        // Save existing schedule records to a temp variable
                        var schedulesDb = Locator.Current.GetService<ISchedulesDatabase>();
                        // The alias names the attached schedules file inside SQL, as in
                        // schedulesDb.schedules.
                        string schedulesDbAlias = "schedulesDb";
                        TableQuery<LegacyScheduleRecord> allLegacyScheduleRecords = conn.Table<LegacyScheduleRecord>();
                        IEnumerable<ScheduleRecord> scheduleRecordsToMigrate = allLegacyScheduleRecords.Select(legacyRecord => new ScheduleRecord {
                            ScheduleId = legacyRecord.ScheduleId,
                            LocalPath = legacyRecord.LocalPath,
                            DestinationNodeId = legacyRecord.DestinationNodeId,
                            Interval = legacyRecord.Interval,
                            LastScanTime = legacyRecord.LastScanTime,
                            ContentFilter = legacyRecord.ContentFilter,
                            ErrorCode = legacyRecord.ErrorCode,
                            IsPaused = legacyRecord.IsPaused,
                            DeduplicateOptions = legacyRecord.DeduplicateOptions,
                            DriveIdentifier = legacyRecord.DriveIdentifier,
                            CreatedDate = legacyRecord.CreatedDate
                        });
                        // Attach takes the service as a BaseDatabase, so the explicit cast throws
                        // InvalidCastException if the registered ISchedulesDatabase is a different
                        // type.
                        BaseDatabase.Attach(
                            (BaseDatabase) schedulesDb,
                            schedulesDbAlias,
                            dbconn => {
                                // Query<int> is used to run the DELETE. It clears every schedule
                                // row in the attached file before InsertAll adds the copied ones,
                                // so the attached table ends up holding only the migrated rows.
                                dbconn.Query<int>($"delete from {schedulesDbAlias}.schedules");
                                dbconn.InsertAll(scheduleRecordsToMigrate);
                                return true; // don't care about the result
                            },
                            5);
                        conn.Execute("drop table if exists schedules");
                        return 15;
                    });
                    break;
                case 15:
                    migrate(conn => {
                        // Defaults to NULL, so existing rows start with no precomputed hash.
                        conn.Execute("alter table uploads add column precomputed_md5 varchar default NULL");
                        return 16;
                    });
                    break;
                case 16:
                    migrate(conn => {
                        conn.Execute("alter table uploads add column content_type integer default NULL");
                        // Folders are set first. The extension update below only touches files
                        // whose content_type is still NULL, so folders are never reclassified.
                        conn.Execute("update uploads set content_type = ? where type = ?", ContentType.None, TargetType.Folder);
                        // The SQL extracts the text from the last '.' onward and lowercases it,
                        // then matches it against the known extension lists. Files with no match
                        // become Other; folders were already set to None.
                        var allMimeTypes = MimeTypeMap.LazyContentMap.Value;
                        // Example for a path ending in photo.JPG: replace(path,'.','') collects
                        // every character that is not a dot, rtrim strips those from the end up to
                        // the last dot, and replacing that prefix with '.' leaves .JPG, which is
                        // lowered to .jpg. A path with no dot keeps its whole text, matches no
                        // list and becomes Other.
                        string migrateContentTypesSql = $@"update uploads
                                                        set content_type =
                                                            (case
                                                                when lower(replace(path, rtrim(path, replace(path, '.', '')), '.')) in ({string.Join(",", allMimeTypes[ContentType.Image].Select(_ => "?"))}) then ?
                                                                when lower(replace(path, rtrim(path, replace(path, '.', '')), '.')) in ({string.Join(",", allMimeTypes[ContentType.Video].Select(_ => "?"))}) then ?
                                                                when lower(replace(path, rtrim(path, replace(path, '.', '')), '.')) in ({string.Join(",", allMimeTypes[ContentType.Sidecar].Select(_ => "?"))}) then ?
                                                                else ?
                                                            end)
                                                        where type = ? and content_type is null";
                        // Each extension of a list is bound to its own '?' of the IN list.
                        conn.Execute(migrateContentTypesSql,
                            allMimeTypes[ContentType.Image].Cast<object>().Append(ContentType.Image)
                            .Concat(allMimeTypes[ContentType.Video]).Append(ContentType.Video)
                            .Concat(allMimeTypes[ContentType.Sidecar]).Append(ContentType.Sidecar)
                            .Append(ContentType.Other).Append(TargetType.File).ToArray());
                        return 17;
                    });
                    break;
                case 17:
                    migrate(conn => {
                        // Creates upload_parts, the table the stats query reads by that literal
                        // name to sum the sizes of parts still remaining.
                        conn.Execute(@"
                        CREATE TABLE upload_parts (
                            id              integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                            part_id         integer,
                            node_id         varchar,
                            upload_id       varchar,
                            size            integer,
                            offset          integer,
                            md5             varchar,
                            status          integer,
                            created_date    bigint,
                            modified_date   bigint
                        );");

                        // Indexes on part_id, node_id and upload_id support the part lookups in
                        // GetAllParts and GetSpecificPart and the upload_id matching in the
                        // obsolete-parts queries.
                        conn.Execute($"create index IF NOT EXISTS IX_multipart_part_id on upload_parts(part_id)");
                        conn.Execute($"create index IF NOT EXISTS IX_multipart_node_id on upload_parts(node_id)");
                        conn.Execute($"create index IF NOT EXISTS IX_multipart_upload_id on upload_parts(upload_id)");
                        string tableName = conn.GetMapping<UploadRecord>().TableName;
                        // upload_id on uploads is the link CountObsoleteParts and
                        // DeleteObsoleteParts use to decide which parts no longer have an upload.
                        conn.Execute($"alter table {tableName} add column upload_id varchar");

                        return 18;
                    });
                    break;
                case 18:
                    migrate(conn => {
                        string tableName = conn.GetMapping<UploadRecord>().TableName;
                        // Both default to 1, so existing rows start expanded and visible. This is
                        // the same state SetAllRecordsToVisible restores.
                        conn.Execute($"alter table {tableName} add column is_expanded integer default 1");
                        conn.Execute($"alter table {tableName} add column is_visible integer default 1");
                        return 19;
                    });
                    break;
                case 19:
                    migrate(conn => {
                        string tableName = conn.GetMapping<UploadRecord>().TableName;
                        // Starting at 0 lets ManualRetryBatch compute manual_retries + retries + 1
                        // on existing rows; a NULL in that sum would make the whole result NULL.
                        conn.Execute($"alter table {tableName} add column manual_retries integer default 0");
                        return 20;
                    });
                    break;
            }
        }

        /// <summary>
        /// After migrating, the actual columns are checked against each mapped record type.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn) {
            // Called after migrating, with the connection the migrations used. The schedules table
            // left uploads.db in migration 14, so only these four mappings are checked.
            BaseDatabase.EnsureColumnsMatch<UploadRecord>(conn);
            BaseDatabase.EnsureColumnsMatch<AutoSaveRecord>(conn);
            BaseDatabase.EnsureColumnsMatch<SettingRecord>(conn);
            BaseDatabase.EnsureColumnsMatch<MultipartUploadRecord>(conn);
        }

        /// <summary>
        /// All records are saved in one transaction. Returns the total number of rows written.
        /// </summary>
        public int SaveUploadRecord(IList<UploadRecord> records) {
            if (records == null) {
                throw new ArgumentNullException(nameof(records));
            }

            // Sum adds the per-record results, 1 for each row written and 0 otherwise. An
            // exception from one record stops the loop and propagates out of the TransactionWrite
            // callback.
            return TransactionWrite(conn => records.Sum(x => InternalSaveUploadRecord(x, conn)));
        }

        public int SaveUploadRecord(UploadRecord record) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            return TransactionWrite(conn => InternalSaveUploadRecord(record, conn));
        }

        /// <summary>
        /// Upsert keyed on (path, destination, schedule). A pending row keeps its current status,
        /// so re-adding a file does not reset work already in progress. The returned value is 1
        /// when a row was written.
        /// </summary>
        private int InternalSaveUploadRecord(UploadRecord record, SQLiteConnection conn) {
            int result = 0;
            var existingRecord = conn.Table<UploadRecord>()
                                     .Where(x => x.Path == record.Path
                                                 && x.DestinationNodeId == record.DestinationNodeId
                                                 && x.ScheduleId == record.ScheduleId)
                                     .FirstOrDefault();

            // A finalized row can be overwritten with the caller's status, so re-adding a
            // completed file queues it again.
            if (existingRecord != null && existingRecord.Status < FinalizedTransferStatusStartValue) {
                record.Status = existingRecord.Status;
            }

            // With no stored row, the caller's own Id is kept, so the insert below uses it as
            // given.
            record.Id = existingRecord?.Id ?? record.Id;

            if (existingRecord == null) {
                // There is no existing record, so perform an insert
                result = conn.Insert(record);
            }

            // Try to first perform an update
            if (result == 0) {
                // Update matches by primary key. It also runs after an insert that reported 0
                // rows.
                result = conn.Update(record);
            }

            /* This is required due to a bug in 1.5.0 where we wrote that migration code. What happens is that
               sqlite writes a new record with id = 0 instead of updating an existing record. We then just overwrite that bad record here.
             */
            if (result == 0) {
                result = conn.Insert(record);
            }

            // A status event is published only when exactly one row was written.
            if (result == 1) {
                // The event is built from the record as saved, including any status copied from
                // the stored row.
                _transferEventService.Publish(record.ToEvent<UploadStatusEvent>());
            }


            return result;
        }

        public int DeleteUploadRecord(UploadRecord record) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // Deletes by primary key. Events are published only when a row was actually removed.
            var result = Write(conn => conn.Delete(record));

            if (result > 0) {
                // Listeners get both the deleted id for its schedule and a general requery hint
                // for this database.
                _eventService.Publish(new DeletedUploadRecordsEvent(record.ScheduleId, record.Id.FromSingle()));
                _eventService.Publish(new TransferDatabaseRequerySuggestedEvent(this));
            }

            return result;
        }

        public void DeleteUploadRecordsForPaths(IEnumerable<string> paths, string scheduleId) {
            if (paths == null) {
                throw new ArgumentNullException(nameof(paths));
            }

            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // An empty path list returns before any transaction is opened.
            if (!paths.Any()) {
                return;
            }

            // Retrieve list of ids and batch 100 at a time
            var batchDeletedIdsResult = TransactionWrite(conn => {
                var deletedBatchesIdsList = new List<IEnumerable<long>>();
                // Path values are escaped and written into the SQL text, 100 per statement, to
                // keep each statement small.
                foreach (var pathsBatches in paths.Batch(100)) {
                    // Each path is normalized without a trailing slash and escaped by EscapeString
                    // before being quoted into the IN list. Only schedule_id is bound as a
                    // parameter.
                    string queryString = "select * from uploads where path in (" +
                                string.Join(",", pathsBatches.Select(p => "'" + BaseDatabase.EscapeString(p.NormalizePathWithoutTrailingSlash()) + "'")) +
                                ") and schedule_id = ?";

                    // Rows are read first to learn their ids, so the event can name exactly which
                    // records were removed.
                    List<UploadRecord> recordsToBeDeleted = conn.Query<UploadRecord>(queryString, scheduleId);
                    var recordsToBeDeletedIds = recordsToBeDeleted.Select(x => x.Id);
                    if (recordsToBeDeletedIds.Any()) {
                        // The ids are numbers taken from the rows just read, so they are joined
                        // into the text directly.
                        var deleteQueryString = "delete from uploads where id in (" + string.Join(",", recordsToBeDeletedIds) + ")";
                        var rowsDeleted = conn.ExecuteScalar<int> (deleteQueryString);
                        deletedBatchesIdsList.Add(recordsToBeDeletedIds);
                    }
                }

                return deletedBatchesIdsList;
            });

            // If everything fits in one batch, listeners get the exact deleted ids. With more
            // batches they only get a re-query hint.
            if (batchDeletedIdsResult.Count == 1) {
                // Example: 150 paths run as batches of 100 and 50. If only the first batch matched
                // rows, the list has one entry and listeners get exact ids. If both matched, they
                // get a requery hint. If neither matched, no event is published at all.
                _eventService.Publish(new DeletedUploadRecordsEvent(scheduleId, batchDeletedIdsResult[0]));
            }
            else if (batchDeletedIdsResult.Count > 1) {
                _eventService.Publish(new TransferDatabaseRequerySuggestedEvent(this));
            }
        }

        /// <summary>
        /// AutoSaveRecord rows are the backup table, since the queries below read AutoSaveRecord
        /// from backup. No event is published for any of the four clears.
        /// </summary>
        public void DeleteAll() {
            // Each table is cleared in its own write, so a failure partway leaves the earlier
            // tables empty.
            Write(conn => conn.DeleteAll<UploadRecord>());
            Write(conn => conn.DeleteAll<AutoSaveRecord>());
            Write(conn => conn.DeleteAll<SettingRecord>());
            Write(conn => conn.DeleteAll<MultipartUploadRecord>());
        }

        /// <summary>
        /// Marks every pending row for this path and destination as Processing, not only this
        /// record. A deferred retry reason (and a manual one when the experiment is on) is cleared
        /// at the same time.
        /// </summary>
        public bool SetProcessing(UploadRecord record, DateTimeOffset statusChanged) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // The latency since Added is recorded before the write, so it is counted even when no
            // row changes.
            var processingTime = Convert.ToInt64((DateTimeOffset.UtcNow - record.Added).TotalMilliseconds);
            Enum pivot = record.IsAutoSave() ? HealthMetrics.BackupStatus.Latency : HealthMetrics.UploadStatus.Latency;
            App.AddHealthMetricWithDimensions(pivot, processingTime, new Dictionary<Enum, object> {
                { TransferStatus.Processing, TransferStatus.Processing.ToString() }
            });

            // The predicate is SQL text with the destination quoted into it, so only path and
            // status remain as bound parameters in the WHERE clause.
            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);
            // Two versions of the query with different placeholder counts. The argument list below
            // must match whichever query was chosen.
            var query = EnableUploaderUpdate ? $"update uploads set status = ?, status_changed = ?,\n                           next_retry = (case when retry_reason in (?, ?) then null else next_retry end),\n                           retry_reason = (case when retry_reason in (?, ?) then ? else retry_reason end)\n                           where path = ? and {destinationPredicate} and status < ?" : $"update uploads set status = ?, status_changed = ?,\n                           next_retry = (case when retry_reason = ? then null else next_retry end),\n                           retry_reason = (case when retry_reason = ? then ? else retry_reason end)\n                           where path = ? and {destinationPredicate} and status < ?";

            // Placeholder count: with the experiment on there are nine (status, time, two reasons
            // in each CASE, None, path, bound); with it off there are seven. Example with it on: a
            // row with reason ManualRetry gets next_retry NULL and reason None, while a row with
            // any other reason keeps both.
            var recordsUpdated = TransactionWrite(conn => {
                bool success = EnableUploaderUpdate ? conn.Execute(query, TransferStatus.Processing, statusChanged, RetryReason.DeferredUploads, RetryReason.ManualRetry, RetryReason.DeferredUploads, RetryReason.ManualRetry, RetryReason.None, record.Path, FinalizedTransferStatusStartValue) >= 1 : conn.Execute(query, TransferStatus.Processing, statusChanged, RetryReason.DeferredUploads, RetryReason.DeferredUploads, RetryReason.None, record.Path, FinalizedTransferStatusStartValue) >= 1;

                if (success) {
                    // The in-memory record is brought in line with the SQL CASE expressions, so it
                    // matches what was stored for its own row.
                    if (record.RetryReason == RetryReason.DeferredUploads || (EnableUploaderUpdate && record.RetryReason == RetryReason.ManualRetry)) {
                        record.RetryReason = RetryReason.None;
                        record.NextRetry = null;
                    }
                    record.Status = TransferStatus.Processing;
                    record.StatusChanged = statusChanged;
                    // Runs on the same connection inside the callback, so the backup row already
                    // has Processing when the events below are published.
                    if (record.IsAutoSave()) {
                        UpdateAutoSaveRecord(conn, record);
                    }
                }

                // The rows are re-read inside the transaction so the events carry the stored
                // values.
                return success ? conn.Query<UploadRecord>("select * from uploads where path = ? and " + destinationPredicate + " and status < ?", record.Path, FinalizedTransferStatusStartValue) : new List<UploadRecord>(0);
            });

            // Published after TransactionWrite returns, one event per re-read row, so sibling rows
            // that share the path and destination are announced as well.
            foreach (var transferRecord in recordsUpdated) {
                _transferEventService.Publish(transferRecord.ToEvent<UploadStatusEvent>());
            }

            return recordsUpdated.Count > 0;
        }

        /// <summary>
        /// Records funnel metrics for final and retry outcomes. Combined flag values are listed
        /// explicitly so they record nothing.
        /// </summary>
        private void RecordUploadFunnelMetric(TransferStatus status, TransferError errorCode) {
            switch (status) {
                case TransferStatus.None:
                    break;
                case TransferStatus.Waiting:
                    break;
                case TransferStatus.Processing:
                    break;
                case TransferStatus.Completed:
                    // Success is counted without the error code as a pivot; the retry, error and
                    // abandonment metrics below pivot on it.
                    _healthMetricService.AddHealthMetric(HealthMetrics.UploadFunnel.FileSuccess,
                                                         1);
                    break;
                case TransferStatus.Retrying:
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileRetry,
                                                                  errorCode,
                                                                  1);
                    break;
                case TransferStatus.Errored:
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileError,
                                                                  errorCode,
                                                                  1);
                    break;
                case TransferStatus.Waiting | TransferStatus.Processing:
                    break;
                case TransferStatus.Waiting | TransferStatus.Retrying:
                    break;
                case TransferStatus.Processing | TransferStatus.Retrying:
                    break;
                case TransferStatus.Waiting | TransferStatus.Processing | TransferStatus.Retrying:
                    break;
                // Canceled has no body of its own and shares the Ignored branch, so a canceled
                // upload is counted as abandoned too.
                case TransferStatus.Canceled:
                // Pre-upload check failures count as file abandonment. Anything else counts as
                // upload abandonment.
                case TransferStatus.Ignored:
                    if (errorCode == TransferError.PreUploadCheckFailed) {
                        _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileAbandoned,
                                                                      errorCode,
                                                                      1);
                    }
                    else {
                        _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.UploadAbandoned,
                                                                      errorCode,
                                                                      1);
                    }

                    break;
                case TransferStatus.Skipped:
                // Same choice as the Canceled and Ignored branch, written as a conditional
                // expression.
                case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                    _healthMetricService.AddHealthMetricWithPivot(errorCode == TransferError.PreUploadCheckFailed
                                                                        ? HealthMetrics.UploadFunnel.FileAbandoned
                                                                        : HealthMetrics.UploadFunnel.UploadAbandoned,
                                                                  errorCode,
                                                                  1);
                    break;
                case TransferStatus.MultipartUploadCompleting:
                    break;
            }
        }

        /// <summary>
        /// Latency is the time since the record was added, in milliseconds. Success metrics report
        /// it in seconds.
        /// </summary>
        private void RecordHealthMetric(UploadRecord record, TransferStatus status, TransferError errorCode, RetryReason retryReason) {
            // UpdateStatus calls this before its write, so record.Retries here is the count the
            // record carried before this change.
            TimeSpan elapsedTime = DateTimeOffset.UtcNow - record.Added;

            var latency = Convert.ToInt64(elapsedTime.TotalMilliseconds);
            // Example: Errored with NetworkError and reason None records error latency, status
            // latency, one Failure and the retry count. Completed with no error records status
            // latency, seconds since discovery and the retry count.
            if (errorCode != TransferError.None) {
                // Backup uploads and manual uploads report under different metric families;
                // IsAutoSave makes the choice here and in the blocks below.
                Enum pivot = record.IsAutoSave() ? HealthMetrics.BackupError.Latency : HealthMetrics.UploadError.Latency;
                App.AddHealthMetricWithDimensions(pivot, latency, new Dictionary<Enum, object> {
                    { errorCode, errorCode.ToString() }
                });
            }

            if (status != TransferStatus.None) {
                Enum pivot = record.IsAutoSave() ? HealthMetrics.BackupStatus.Latency : HealthMetrics.UploadStatus.Latency;
                App.AddHealthMetricWithDimensions(pivot, latency, new Dictionary<Enum, object> {
                    { status, status.ToString() }
                });
            }

            if (retryReason != RetryReason.None) {
                App.AddHealthMetricWithDimensions(HealthMetrics.UploadRetryReason.Latency, latency, new Dictionary<Enum, object> {
                    { retryReason, retryReason.ToString() }
                });
            }

            if (status == TransferStatus.Errored) {
                if (record.IsAutoSave()) {
                    App.AddHealthMetricWithDimensions(HealthMetrics.BackupUploads.Failure, 1);
                    App.AddHealthMetricWithDimensions(HealthMetrics.BackupUploads.Retries, record.Retries);
                }
                else {
                    App.AddHealthMetricWithDimensions(HealthMetrics.Uploads.Failure, 1);
                    App.AddHealthMetricWithDimensions(HealthMetrics.Uploads.Retries, record.Retries);
                }
            }
            if (status == TransferStatus.Completed || status == TransferStatus.Ignored || status == TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads) {
                // Convert.ToInt64 rounds TotalSeconds to the nearest whole second rather than
                // cutting off the fraction.
                var totalElapsedtimeSec = Convert.ToInt64(elapsedTime.TotalSeconds);
                if (record.IsAutoSave()) {
                    App.AddHealthMetricWithDimensions(HealthMetrics.BackupUploads.TimeSinceDiscoveredToUpload, totalElapsedtimeSec);
                    App.AddHealthMetricWithDimensions(HealthMetrics.BackupUploads.Retries, record.Retries);
                }
                else {
                    App.AddHealthMetricWithDimensions(HealthMetrics.Uploads.TimeSinceDiscoveredToUpload, totalElapsedtimeSec);
                    App.AddHealthMetricWithDimensions(HealthMetrics.Uploads.Retries, record.Retries);
                }
            }
        }

        /// <summary>
        /// Handles every status change except Processing and Waiting, which have their own methods.
        /// Computes retries, the retry timer and the next retry time, updates all pending rows for
        /// the path, and mirrors the change into the backup table for backup uploads.
        /// </summary>
        public bool UpdateStatus(UploadRecord record, TransferStatus status, DateTimeOffset statusChanged, TransferError errorCode, RetryReason retryReason, Node node = null) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            Require.AreNotEqual(status, TransferStatus.Processing, nameof(status), $"Cannot update status to {nameof(TransferStatus.Processing)} in {nameof(UpdateStatus)}() method, use {nameof(SetProcessing)}() method.");
            Require.AreNotEqual(status, TransferStatus.Waiting, nameof(status), $"Cannot update status to {nameof(TransferStatus.Waiting)}.");

            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);

            // The ceiling comes from the periodic strategy under the experiment, and from
            // ManualUploadMaxRetries otherwise.
            int maxRetries = EnableUploaderUpdate ? ManualUploadMaxPeriodicRetries : _appSettings.ManualUploadMaxRetries;
            // Once the retry budget is used up, a non-final status is forced to Errored. Network
            // errors, size changes and pending-node completion are exempt, so they can keep
            // retrying.
            if (record.Retries >= maxRetries && status != TransferStatus.Completed && status != TransferStatus.Ignored && status != TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads &&
                errorCode != TransferError.NetworkError && errorCode != TransferError.SizeChangedBeforeUpload && retryReason != RetryReason.PendingNodeCompleting) {
                // Example: ceiling 10 and record.Retries 10. Status Retrying with an error other
                // than the three exempt ones becomes Errored and records one fatal metric. The
                // same call with NetworkError stays Retrying.
                status = TransferStatus.Errored;
                _healthMetricService.AddHealthMetricWithPivot(record.GetTransferFatalHealthMetricName(),
                                                              errorCode,
                                                              1);
            }

            // Metrics see the status after any forcing to Errored, together with the original
            // error code.
            RecordHealthMetric(record, status, errorCode, retryReason);

            RecordUploadFunnelMetric(status, errorCode);

            if (record.TargetType == TargetType.File) {
                // Reliability metrics cover files only; status changes on folders skip them.
                RecordUploadReliabilityMetric(status, record);
            }

            // Metrics above still see PreUploadCheckFailed, but it is stored as None.
            if (errorCode == TransferError.PreUploadCheckFailed) {
                errorCode = TransferError.None;
            }

            var recordsUpdated = TransactionWrite(conn => {
                StringBuilder querybuilder = new StringBuilder(
                    "update uploads set status = ?, status_changed = ?, error_code = ?, retry_reason = ?");

                // Same WHERE as SetProcessing and ResetToWaiting: every pending row with this path
                // and destination, in any schedule.
                string whereClause = " where path = ? and " + destinationPredicate + " and status < ?";

                List<object> args = new List<object> { status, statusChanged, errorCode, retryReason };
                List<object> whereArgs = new List<object> { record.Path, FinalizedTransferStatusStartValue };

                // Retries are taken from the highest count among the matching pending rows, not
                // from the in-memory record.
                int retries = conn.ExecuteScalar<int>("select max(retries) from uploads" + whereClause, whereArgs.ToArray());
                bool setRetryTimerStart = false;
                bool resetRetryTimerStart = false;
                // The default strategy stays in place for every status the switch does not
                // replace, including Retrying when the experiment is off.
                bool resetRetries = false;
                // Default backoff: exponential from 1 s up to the configured service maximum,
                // starting with no free retries.
                IBackoffStrategy backoffStrategy = new ExponentialBackoffStrategy(() => 0, () => TimeSpan.FromSeconds(1),
                                                                                  () => TimeSpan.FromSeconds(_appSettings.CloudDriveServiceMaxBackOffInSeconds));
                switch (status) {
                    case TransferStatus.Retrying:
                        // setRetryTimerStart also decides whether the retry count goes up by one
                        // below, so Retrying always increments before any reset.
                        setRetryTimerStart = true;
                        // Moving away from a completing or resume-state reason starts the retry
                        // count again from zero.
                        resetRetries = (record.RetryReason == RetryReason.ResumableCompleting || record.RetryReason == RetryReason.NoResumeState || record.RetryReason == RetryReason.PendingNodeCompleting)
                                       && retryReason != record.RetryReason;
                        // A new timer starts only on a NoResumeState retry when the record has no
                        // timer yet. In every other case the existing timer is kept.
                        resetRetryTimerStart = retryReason == RetryReason.NoResumeState && !record.RetryTimerStart.HasValue;
                        if (EnableUploaderUpdate) {
                            backoffStrategy = _exponentialPeriodicBackoffStrategy;
                        }
                        break;
                    case TransferStatus.Completing:
                        // Only the pending-node wait counts as a retry. A ResumableCompleting wait
                        // keeps the count it already had and uses the resumable-completion
                        // strategy.
                        setRetryTimerStart = retryReason == RetryReason.PendingNodeCompleting;
                        backoffStrategy = retryReason == RetryReason.PendingNodeCompleting
                                          ? _pendingNodeNeedsCompletionBackoffStrategy
                                          : _waitForResumeCompletionBackoffStrategy;
                        // The retry timer starts only when a record first enters a completing wait
                        // without already having a timer.
                        resetRetryTimerStart = !record.RetryTimerStart.HasValue
                                               && record.RetryReason != RetryReason.ResumableCompleting && record.RetryReason != RetryReason.PendingNodeCompleting
                                               && (retryReason == RetryReason.ResumableCompleting || retryReason == RetryReason.PendingNodeCompleting);
                        break;
                    case TransferStatus.Completed:
                    // Final statuses end with retries 0, no next_retry and no timer, because
                    // resetRetries is true while resetRetryTimerStart stays false.
                    case TransferStatus.Canceled:
                    case TransferStatus.Errored:
                    case TransferStatus.Ignored:
                    case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                        resetRetries = true;
                        break;
                }

                // Order matters: increment first, then reset. A final status therefore always
                // stores 0 retries.
                retries = setRetryTimerStart ? ++retries : retries;
                // Example: three stored retries and a move from ResumableCompleting to a different
                // retry reason. The count goes to 4, then resetRetries sets it to 0, and the next
                // retry is computed for count 0. A further Retrying with an unchanged reason just
                // goes to 4.
                retries = resetRetries ? 0 : retries;
                querybuilder.Append(", retries = ?");
                args.Add(retries);


                querybuilder.Append(", retry_timer_start = ?");
                // A final status clears the retry timer; otherwise the existing timer is kept
                // unless a new one was started.
                args.Add(resetRetryTimerStart ? _clock.Now : (resetRetries ? null : record.RetryTimerStart));

                // The next retry is computed from the final count. The periodic strategy returns
                // an absolute time; the others give a delay added to the clock's current time.
                DateTimeOffset? nextRetry = resetRetries ? null : GetNextRetry(backoffStrategy, retries);

                querybuilder.Append(", next_retry = ?");
                args.Add(nextRetry);

                // The node columns in the table change only when a node is passed. Without one,
                // the stored node_id and parent_id keep their values.
                if (node != null) {
                    querybuilder.Append(", node_id = ?");
                    args.Add(node.NodeId);
                    querybuilder.Append(", parent_id = ?");
                    args.Add(node.Parents?.FirstOrDefault());
                }

                querybuilder.Append(", upload_id = ?");
                // upload_id is always written from the record. A record with no upload id
                // therefore clears the column, and parts that pointed at the old value can then be
                // treated as orphans by DeleteObsoleteParts.
                args.Add(record.UploadId);

                querybuilder.Append(whereClause);
                args.AddRange(whereArgs);

                bool success = (conn.Execute(querybuilder.ToString(), args.ToArray()) >= 1);

                if (success) {
                    record.Status = status;
                    record.StatusChanged = statusChanged;
                    record.ErrorCode = errorCode;
                    record.Retries = retries;
                    record.RetryReason = retryReason;
                    record.NextRetry = nextRetry;
                    // After success, the in-memory record's node id and parent id are overwritten,
                    // and become null when no node was passed.
                    record.NodeId = node?.NodeId;
                    record.ParentId = node?.Parents?.FirstOrDefault();
                    if (record.IsAutoSave()) {
                        if (node != null) {
                            // With a node, the backup row also receives the node id, version,
                            // parents, content version and cloud name.
                            UpdateAutoSaveRecordWithNode(conn, record, node);
                        }
                        else {
                            UpdateAutoSaveRecord(conn, record);
                        }
                    }
                }

                // The rows are re-read by the new status. A final status makes them no longer
                // pending.
                return success ? conn.Query<UploadRecord>("select * from  uploads where path = ? and " + destinationPredicate + " and status = ?", record.Path, status) : new List<UploadRecord>(0);
            });

            foreach (var transferRecord in recordsUpdated) {
                _transferEventService.Publish(transferRecord.ToEvent<UploadStatusEvent>());
            }

            return recordsUpdated.Count > 0;
        }

        /// <summary>
        /// The periodic strategy works out an absolute time itself. Other strategies return a delay
        /// that is added to now.
        /// </summary>
        private DateTimeOffset? GetNextRetry(IBackoffStrategy strategy, int count) {
            if (strategy == null) {
                return null;
            }

            if (strategy is ExponentialPeriodicBackoffStrategy expPeriodicBackoff) {
                // The periodic strategy returns an absolute time, and this path writes no log
                // line; only the delay path below logs.
                return expPeriodicBackoff.CalculateNextRetry(count, _clock.Now);
            }

            var backoff = strategy.GetBackOff(count);
            // Example: a strategy delay of 8 seconds gives a next retry 8 seconds after the
            // clock's current time.
            var nextRetry = _clock.Now + backoff;
            _logger.Information("Setting the next retry to {Next} for backoff timer {Backoff}", nextRetry, backoff);
            return nextRetry;
        }

        /// <summary>
        /// Puts every pending row for the path back to Waiting. Retry counters are left unchanged.
        /// The metric switch below runs after record.Status has already been set to Waiting, so
        /// with a successful write none of its cases match.
        /// </summary>
        public bool ResetToWaiting(UploadRecord record, DateTimeOffset statusChanged, TransferError errorCode, RetryReason retryReason) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // As in SetProcessing, the latency metric is recorded before the write, whether or not
            // any row changes.
            var processingTime = Convert.ToInt64((DateTimeOffset.UtcNow - record.Added).TotalMilliseconds);
            Enum pivot = record.IsAutoSave() ? HealthMetrics.BackupStatus.Latency : HealthMetrics.UploadStatus.Latency;
            App.AddHealthMetricWithDimensions(pivot, processingTime, new Dictionary<Enum, object> {
                { TransferStatus.Waiting, TransferStatus.Waiting.ToString() }
            });
            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);
            // Unlike UpdateStatus, this leaves retries, next_retry and the retry timer as stored.
            // Error code and retry reason are overwritten with the arguments.
            var query =
                "update uploads set status = ?, status_changed = ?, error_code = ?, retry_reason = ? where path = ? and " +
                destinationPredicate + " and status < ?";

            var queryArgs = new object[] {
                TransferStatus.Waiting,
                statusChanged,
                errorCode,
                retryReason,
                record.Path,
                FinalizedTransferStatusStartValue
            };

            var recordsUpdated = TransactionWrite(conn => {
                bool success = (conn.Execute(query, queryArgs.ToArray()) >= 1);

                if (success) {
                    record.Status = TransferStatus.Waiting;
                    record.StatusChanged = statusChanged;
                    if (record.IsAutoSave()) {
                        UpdateAutoSaveRecord(conn, record);
                    }
                }

                return success
                           ? conn.Query<UploadRecord>(
                               "select * from uploads where path = ? and " + destinationPredicate +
                               " and status < ?",
                               record.Path,
                               FinalizedTransferStatusStartValue)
                           : new List<UploadRecord>(0);
            });

            var resetCount = recordsUpdated.Count;
            if (resetCount > 0) {
                switch (record.Status) {
                    case TransferStatus.Processing:
                        App.AddHealthMetric(HealthMetrics.UploadRestarted.Processing, resetCount, null, Serilog.Events.LogEventLevel.Information);
                        App.AddHealthMetric(HealthMetrics.Generic.Placeholder_3, resetCount, null, Serilog.Events.LogEventLevel.Information);
                        break;
                    case TransferStatus.Completed:
                        App.AddHealthMetric(HealthMetrics.UploadRestarted.Completed, resetCount, null, Serilog.Events.LogEventLevel.Information);
                        break;
                    case TransferStatus.Completing:
                        App.AddHealthMetric(HealthMetrics.UploadRestarted.Completing, resetCount, null, Serilog.Events.LogEventLevel.Information);
                        break;
                    case TransferStatus.Retrying:
                        App.AddHealthMetric(HealthMetrics.UploadRestarted.Retrying, resetCount, null, Serilog.Events.LogEventLevel.Information);
                        break;
                }
            }

            foreach (var transferRecord in recordsUpdated) {
                _transferEventService.Publish(transferRecord.ToEvent<UploadStatusEvent>());
            }

            return resetCount > 0;
        }

        /// <summary>
        /// Node ids are sent in batches of 200 placeholders to stay under SQLite's parameter limit.
        /// The count reflects upload rows only.
        /// </summary>
        public int SetReupdateNodesToWaiting(List<string> reupdateNodeIds) {
            if (reupdateNodeIds == null) {
                throw new ArgumentNullException(nameof(reupdateNodeIds));
            }

            int numberOfRecordsUpdated = TransactionWrite(conn => {
                var count = 0;

                // Example: 450 ids run as batches of 200, 200 and 50, each batch issuing one
                // uploads UPDATE and one backup UPDATE.
                foreach (var batch in reupdateNodeIds.Batch(200)) {
                    List<string> batchNodeIds = batch.ToList();
                    string placeholders = String.Join(",", batchNodeIds.Select(_ => "?"));
                    string uploadsQuery = @"update uploads set status = ?, retry_reason = ?, next_retry = ? where node_id in (" + placeholders + ")";
                    string backupQuery = @"update backup set status = ?, retry_reason = ? where node_id in (" + placeholders + ")";
                    // next_retry is bound to null, so reupdated rows pass the filterRetries check
                    // in GetAll straight away. Backup rows have no next_retry column.
                    var uploadsArgs = new List<object> { TransferStatus.Waiting, RetryReason.Reupdate, null };
                    uploadsArgs.AddRange(batchNodeIds);
                    var backupArgs = new List<object> { TransferStatus.Waiting, RetryReason.Reupdate };
                    backupArgs.AddRange(batchNodeIds);
                    count += conn.Execute(uploadsQuery, uploadsArgs.ToArray());
                    conn.Execute(backupQuery, backupArgs.ToArray());
                }

                if (count > 0) {
                    // Recorded inside the callback, once for the total across all batches.
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.Reupdate, count, null, Serilog.Events.LogEventLevel.Information);
                }

                return count;
            });
            return numberOfRecordsUpdated;
        }

        /// <summary>
        /// Without the experiment, a single combined metric is recorded, indexed by raw retry
        /// count. With the experiment, counts are turned into retry-period indexes, and automatic,
        /// manual and combined results are reported separately.
        /// </summary>
        private void RecordUploadReliabilityMetric(TransferStatus status, UploadRecord uploadRecord) {
            // Both values come from the in-memory record, which UpdateStatus has not changed yet
            // when it calls this.
            int numberOfRetries = uploadRecord.Retries;
            int manualRetries = uploadRecord.ManualRetries;
            if (!EnableUploaderUpdate) {
                App.AddHealthMetricWithDimensions(status == TransferStatus.Completed
                                                      ? HealthMetrics.UploadReliability.CombinedSuccess
                                                      : HealthMetrics.UploadReliability.CombinedFailure,
                                                  1,
                                                  new Dictionary<Enum, object> {
                                                      { Pivots.UploadReliabilityRetryIndex.RetryIndex, (long) numberOfRetries }
                                                  });
            }
            else {
                int acRetryIndex = _exponentialPeriodicBackoffStrategy.CountToRetry(numberOfRetries);
                int manualRetryIndex = _exponentialPeriodicBackoffStrategy.CountToRetry(manualRetries);
                var completed = status == TransferStatus.Completed;
                Enum pivot;
                long retryIndex;
                // Example with the experiment on: Retries 4, ManualRetries 2, reason ManualRetry
                // and status Completed record CompletedManualRetry at index CountToRetry(2), then
                // CombinedSuccess at index CountToRetry(6).
                if (uploadRecord.RetryReason == RetryReason.ManualRetry) {
                    pivot = completed ? HealthMetrics.UploadReliability.CompletedManualRetry : HealthMetrics.UploadReliability.FailedManualRetry;
                    retryIndex = manualRetryIndex;
                }
                else {
                    pivot = completed ? HealthMetrics.UploadReliability.Success : HealthMetrics.UploadReliability.Failure;
                    retryIndex = acRetryIndex;
                }
                App.AddHealthMetricWithDimensions(pivot, 1, new Dictionary<Enum, object> {
                    { Pivots.UploadReliabilityRetryIndex.RetryIndex, retryIndex }
                });

                int combinedRetries = numberOfRetries + manualRetries;
                int combinedRetryIndex = _exponentialPeriodicBackoffStrategy.CountToRetry(combinedRetries);
                var combinedPivot = completed ? HealthMetrics.UploadReliability.CombinedSuccess : HealthMetrics.UploadReliability.CombinedFailure;
                App.AddHealthMetricWithDimensions(combinedPivot, 1, new Dictionary<Enum, object> {
                    { Pivots.UploadReliabilityRetryIndex.RetryIndex, (long) combinedRetryIndex }
                });
            }
        }

        public int GetReupdateNodesRemaining() {
            // Counts across every schedule. Only pending rows with reason Reupdate are included,
            // so the number falls as those rows leave the pending range.
            var query = "select count (*) from uploads where retry_reason = ? and status < ?";
            var reuploadsRemaining = Read(conn => conn.ExecuteScalar<int>(query, RetryReason.Reupdate, FinalizedTransferStatusStartValue));
            return reuploadsRemaining;
        }

        public List<UploadRecord> GetUploadsByPartialPath(string partialPath, string scheduleId = null) {
            if (partialPath == null) {
                throw new ArgumentNullException(nameof(partialPath));
            }

            var queryParams = new List<object>();
            StringBuilder queryBuilder = new StringBuilder();

            // The caller supplies any LIKE wildcards. Without them this is an exact match.
            queryBuilder.Append("select * from uploads where path like ?");
            queryParams.Add(partialPath);

            if (scheduleId != null) {
                queryBuilder.Append(" and schedule_id = ?");
                queryParams.Add(scheduleId);
            }

            // The guard turns a null from Read into an InvalidOperationException rather than
            // returning null.
            return Read(conn => conn.Query<UploadRecord>(queryBuilder.ToString(), queryParams.ToArray()))
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetUploadsByPartialPath)}' is null.");
        }

        [JetBrains.Annotations.CanBeNull]
        public UploadRecord GetUploadRecordById(long id) {
            // Returns null when no row has this id.
            var records = Read(conn => conn.Query<UploadRecord>("select * from uploads where id = ?", id));
            return records.FirstOrDefault();
        }


        [JetBrains.Annotations.CanBeNull]
        public UploadRecord GetUploadRecordByBackupId(long backupId) {
            var autoSaveRecord = GetBackupRecordById(backupId);
            if (autoSaveRecord == null) {
                return null;
            }

            // The backup row's path is passed as the LIKE pattern, which ignores case (and % or _):
            // the row of the same path is taken, not that of a name differing only in case.
            var uploadRecords = GetUploadsByPartialPath(autoSaveRecord.Path, autoSaveRecord.ScheduleId);
            return uploadRecords.FirstOrDefault(r => r.Path == autoSaveRecord.Path);
        }


        [JetBrains.Annotations.CanBeNull]
        public AutoSaveRecord GetBackupRecordById(long id) {
            var records = Read(conn => conn.Query<AutoSaveRecord>("select * from backup where id = ?", id));
            return records.FirstOrDefault();
        }

        /// <summary>
        /// Only uploads rows are deleted, and no event is published.
        /// </summary>
        public int DeleteUploadRecordsForScheduleId(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return Write(conn => {
                // ExecuteScalar on a DELETE returns no row, so the returned count is 0 rather than
                // the number of rows deleted.
                return conn.ExecuteScalar<int>("delete from uploads where schedule_id = ?", scheduleId);
            });
        }

        public void DeletePendingUploadsForSchedule(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Pending means a status below Completed in both tables. Each table's own count
            // decides whether its event is published after the write.
            var result = TransactionWrite(conn => {
                var uploadsDeleted = conn.Execute("delete from uploads where schedule_id = ? and status < ?",
                                                  scheduleId,
                                                  FinalizedTransferStatusStartValue);

                var backupDeleted = conn.Execute("delete from backup where schedule_id = ? and status < ?",
                                                 scheduleId,
                                                 FinalizedTransferStatusStartValue);
                return (uploadsDeleted, backupDeleted);
            });

            if (result.Item1 > 0) {
                _eventService.Publish(new UploadDatabaseCancelPendingEvent(this));
            }

            if (result.Item2 > 0) {
                _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
            }
        }

        public void DeletePendingAndErroredUploadsForSchedule(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            var result = TransactionWrite(conn => {
                // Errored is matched by its own test next to the pending range. Example: a
                // schedule with 5 pending and 2 errored uploads loses all 7 uploads rows.
                var uploadsDeleted = conn.Execute("delete from uploads where schedule_id = ? and (status < ? or status = ?)",
                                                  scheduleId,
                                                  FinalizedTransferStatusStartValue,
                                                  TransferStatus.Errored);

                var backupDeleted = conn.Execute("delete from backup where schedule_id = ? and (status < ? or status = ?)",
                                                 scheduleId,
                                                 FinalizedTransferStatusStartValue,
                                                 TransferStatus.Errored);
                return (uploadsDeleted, backupDeleted);
            });

            if (result.Item1 > 0) {
                // Publishes the same clear-completed event that ClearCompleted uses.
                _eventService.Publish(new UploadDatabaseClearCompletedEvent(this));
            }

            if (result.Item2 > 0) {
                _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
            }
        }

        /// <summary>
        /// Removes finalized rows. The event is published even when nothing was removed.
        /// </summary>
        public int ClearCompleted(string scheduleId = "ManualUpload") {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // status >= Completed selects only finalized rows of this schedule. The backup table
            // is not touched.
            var uploadsClearedCount = Write(conn =>
                                                conn.ExecuteScalar<int>("delete from uploads where status >= ? and schedule_id = ?",
                                                                        FinalizedTransferStatusStartValue,
                                                                        scheduleId));

            _eventService.Publish(new UploadDatabaseClearCompletedEvent(this));
            return uploadsClearedCount;
        }

        public DateTimeOffset GetUploadTimeForDeferredUploads(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Every deferred row of a schedule shares the same next_retry, so any one row gives
            // the time.
            return Read(conn => conn.ExecuteScalar<DateTimeOffset>("select next_retry from uploads where schedule_id = ? and retry_reason = ? and status = ? limit 1", scheduleId, RetryReason.DeferredUploads, TransferStatus.Waiting));
        }

        public int ResetDeferredUploadsForSchedule(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return Write(conn => {
                // Example: 30 deferred uploads rows and 28 matching backup rows return 30. The
                // tables are updated by separate statements, so their counts can differ.
                int result = conn.Execute("update uploads set next_retry = null, retry_reason = ? where schedule_id = ? and retry_reason = ? and status = ?", RetryReason.None, scheduleId, RetryReason.DeferredUploads, TransferStatus.Waiting);
                int backupRows = conn.Execute("update backup set retry_reason = ? where schedule_id = ? and retry_reason = ? and status = ?", RetryReason.None, scheduleId, RetryReason.DeferredUploads, TransferStatus.Waiting);

                return result > backupRows ? result : backupRows; // return the greater of the two
            });
        }

        public int SetNextUploadTimeForSchedule(string scheduleId, DateTimeOffset? dateTimeOffset) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return Write(conn => {
                // next_retry is written as raw ticks. A null offset clears the time but still
                // marks the rows as deferred.
                int result = conn.Execute("update uploads set next_retry = ?, retry_reason = ? where schedule_id = ? and status = ?", dateTimeOffset?.Ticks, RetryReason.DeferredUploads, scheduleId, TransferStatus.Waiting);
                // The backup statement neither checks the current retry reason nor touches a time
                // column, so every Waiting backup row of the schedule becomes deferred.
                int backupRows = conn.Execute("update backup set retry_reason = ? where schedule_id = ?  and status = ?", RetryReason.DeferredUploads, scheduleId, TransferStatus.Waiting);

                return result > backupRows ? result : backupRows; // return the greater of the two
            });
        }

        /// <summary>
        /// Splits the records by whether a manual retry overlaps the current automatic retry
        /// period. Overlapping records keep their period and count one more attempt. The others
        /// move their automatic retries into manual_retries and start over.
        /// </summary>
        private int ManualRetryRecords(SQLiteConnection conn, IEnumerable<UploadRecord> records, DateTimeOffset changed, string scheduleId, TransferStatus[] backupStatuses) {
            // Although this batch size could be increased for faster execution, it is better not to create extremely
            // large queries to avoid affecting other tasks operating on the database in parallel.
            var overlappingBatch = new List<long>(ManualRetryBatchSize);
            var notOverlappingBatch = new List<long>(ManualRetryBatchSize);

            int count = 0;
            foreach (var record in records) {
                // The change time, the record's NextRetry and its Retries decide which list the
                // record joins. The two lists are flushed independently of each other.
                var isCurrentlyOverlapping = _exponentialPeriodicBackoffStrategy.IsManualRetryOverlapping(changed, record.NextRetry, record.Retries);
                var currentBatch = isCurrentlyOverlapping ? overlappingBatch : notOverlappingBatch;
                currentBatch.Add(record.Id);
                // A full batch is flushed as soon as it reaches 900 ids, staying under SQLite's
                // 999-parameter limit with room for the fixed arguments.
                if (currentBatch.Count >= ManualRetryBatchSize) {
                    count += ManualRetryBatch(conn, currentBatch, changed, isCurrentlyOverlapping);
                    currentBatch.Clear();
                }
            }

            // Leftover ids under 900 in each list are written here. ManualRetryBatch returns 0 at
            // once for an empty list.
            count += ManualRetryBatch(conn, overlappingBatch, changed, true);
            count += ManualRetryBatch(conn, notOverlappingBatch, changed, false);

            // Update backup records
            if (scheduleId != "ManualUpload" && count > 0) {
                // Example: statuses Processing, Retrying and Waiting give (status = ? OR status =
                // ? OR status = ?). The update covers every backup row of the schedule in those
                // statuses, not only the rows whose uploads were retried.
                var whereClause = string.Join(" OR ", backupStatuses.Select(_ => "status = ?"));
                var backupQuery = $@"update backup set status = ?, status_changed = ?, error_code = 0 where ({whereClause}) and schedule_id = ?";
                var args = new List<object> { TransferStatus.Waiting, changed };
                args.AddRange(backupStatuses.Cast<object>());
                args.Add(scheduleId);
                int backupRows = conn.Execute(backupQuery, args.ToArray());
                if (backupRows > 0) {
                    _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
                }
            }

            return count;
        }

        /// <summary>
        /// Manually retries a batch of upload records.
        /// </summary>
        private int ManualRetryBatch(SQLiteConnection conn, List<long> recordIds, DateTimeOffset changed, bool isOverlapping) {
            if (recordIds.Count == 0) {
                return 0;
            }

            // One placeholder per id. With 900 ids and the three fixed values of the
            // non-overlapping update, the statement binds 903 parameters.
            var ids = string.Join(",", Enumerable.Repeat("?", recordIds.Count));

            string manualReupdate;
            List<object> queryArguments;
            if (isOverlapping) {
                // Example of an overlapping record: retries 3 becomes 4, the retry reason is kept,
                // and next_retry is cleared so the row can be picked up at once.
                manualReupdate = $@"update uploads
                set status = ?,
                   status_changed = ?,
                   retries = retries + 1,
                   next_retry = null,
                   error_code = 0,
                   retry_timer_start = null
                where id in ({ids})";
                queryArguments = new List<object> { TransferStatus.Waiting, changed };
            }
            else {
                // Example of a non-overlapping record: retries 3 and manual_retries 2 become
                // manual_retries 6 and retries 0, with reason ManualRetry.
                manualReupdate = $@"update uploads
                set status = ?,
                    status_changed = ?,
                    manual_retries = manual_retries + retries + 1,
                    retries = 0,
                    retry_reason = ?,
                    next_retry = null,
                    error_code = 0,
                    retry_timer_start = null
                where id in ({ids})";
                queryArguments = new List<object> { TransferStatus.Waiting, changed, RetryReason.ManualRetry };
            }

            queryArguments.AddRange(recordIds.Cast<object>());
            var result = conn.Execute(manualReupdate, queryArguments.ToArray());
            return result;
        }

        public int RetryErroredRecords(out DateTimeOffset? statusChangeDate, string scheduleId = "ManualUpload") {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Set to null up front, so the out value is defined on every path; it is replaced only
            // when rows changed.
            statusChangeDate = null;
            var changed = DateTimeOffset.Now;
            int rows = TransactionWrite(conn => {
                // Under the experiment, retry history is kept through ManualRetryRecords.
                // Otherwise every counter is reset to zero.
                if (EnableUploaderUpdate) {
                    // Only Errored rows are loaded. The backup update and its requery event happen
                    // inside ManualRetryRecords.
                    var errored = conn.Query<UploadRecord>("select * from uploads where status = ? and schedule_id = ?", TransferStatus.Errored, scheduleId);
                    var erroredRetries = ManualRetryRecords(conn, errored, changed, scheduleId, new[] { TransferStatus.Errored });
                    if (erroredRetries > 0) {
                        _healthMetricService.AddHealthMetric(HealthMetrics.UploadRestarted.Errored, erroredRetries, null, Serilog.Events.LogEventLevel.Information);
                        _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileDiscovered, Pivots.FileDiscoveredSource.Errored, erroredRetries);
                    }
                    return erroredRetries;
                }
                // Without the experiment, all counters and the retry reason are cleared in one
                // statement.
                int count = conn.Execute("update uploads set status = ?, status_changed = ?, retries = 0, retry_reason = ?, next_retry = null, error_code = 0, retry_timer_start = null where status = ? and schedule_id = ?", TransferStatus.Waiting, changed, RetryReason.None, TransferStatus.Errored, scheduleId);
                // ManualUpload rows have no backup rows, so the backup table is touched only for a
                // real schedule.
                if (scheduleId != "ManualUpload") {
                    int backupRows = conn.Execute(
                        @"update backup set status = ?, status_changed = ?, error_code = 0 where status = ? and schedule_id = ?",
                        TransferStatus.Waiting,
                        changed,
                        TransferStatus.Errored,
                        scheduleId);
                    if (backupRows > 0) {
                        _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
                    }
                }

                if (count > 0) {
                    _healthMetricService.AddHealthMetric(HealthMetrics.UploadRestarted.Errored, count, null, Serilog.Events.LogEventLevel.Information);
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileDiscovered, Pivots.FileDiscoveredSource.Errored, count);
                }
                return count;
            });
            if (rows != 0) {
                statusChangeDate = changed;
            }

            // Published even when no rows changed.
            _eventService.Publish(new UploadDatabaseRetryErroredRecordsEvent(this, scheduleId));
            return rows;
        }

        public int RetryNonCompletedRecords(out DateTimeOffset? statusChangeDate, string scheduleId = "ManualUpload") {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Retrying in-flight records is only possible under the uploader experiment. Otherwise
            // nothing is done.
            if (!EnableUploaderUpdate) {
                statusChangeDate = null;
                return 0;
            }

            statusChangeDate = null;
            var changed = DateTimeOffset.Now;
            var rows = TransactionWrite(conn => {
                // Waiting rows are included too, so queued uploads also get a manual-retry pass
                // and can move their retries into manual_retries.
                var records = conn.Query<UploadRecord>("select * from uploads where (status = ? or status = ? or status = ?) and schedule_id = ?", 
                    TransferStatus.Processing, TransferStatus.Retrying, TransferStatus.Waiting, scheduleId);
                var retries = ManualRetryRecords(
                    conn,
                    records,
                    changed,
                    scheduleId,
                    new[] {
                        TransferStatus.Processing,
                        TransferStatus.Retrying,
                        TransferStatus.Waiting
                    });
                if (retries > 0) {
                    // Counts use the statuses as loaded, before the update. Waiting rows are
                    // retried but have no restart metric.
                    var processingRetries = records.Count(r => r.Status == TransferStatus.Processing);
                    var retryingRetries = records.Count(r => r.Status == TransferStatus.Retrying);
                    if (processingRetries > 0) {
                        _healthMetricService.AddHealthMetric(HealthMetrics.UploadRestarted.Processing, processingRetries, null, Serilog.Events.LogEventLevel.Information);
                    }

                    if (retryingRetries > 0) {
                        _healthMetricService.AddHealthMetric(HealthMetrics.UploadRestarted.Retrying, retryingRetries, null, Serilog.Events.LogEventLevel.Information);
                    }
                }

                return retries;
            });

            if (rows != 0) {
                statusChangeDate = changed;
            }

            return rows;
        }

        public int RetryErroredRecord(UploadRecord record, DateTimeOffset statusChangeDate) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            var rows = TransactionWrite(conn => {
                TransferStatus newStatus = TransferStatus.Waiting;
                // Status, ticks and id are written into the SQL text. Only rows that are still
                // Errored change, so a record that has moved on is left alone.
                var query =
                    $@"update uploads
                    set status = {(int) newStatus},
                        status_changed = {statusChangeDate.Ticks},
                        retries = 0,
                        retry_reason = {(int) default(RetryReason)},
                        next_retry = null,
                        error_code = 0,
                        retry_timer_start = null
                    where status = {(int) TransferStatus.Errored}
                        and schedule_id = ?
                        and id = {record.Id}";
                // Only the schedule id is bound; the other values are written into the text. A
                // record that has already left Errored gives 0.
                int count = conn.Execute(query, record.ScheduleId);
                // For backup uploads, the in-memory record and the backup row are updated. In
                // every other case, including a count of 0, a transfer requery hint is published
                // instead.
                if (record.IsAutoSave() && count > 0) {
                    record.Status = newStatus;
                    record.StatusChanged = statusChangeDate;
                    record.ErrorCode = TransferError.None;
                    record.NextRetry = null;
                    record.RetryReason = RetryReason.None;
                    record.RetryTimerStart = null;
                    UpdateAutoSaveRecord(conn, record);
                    _backupEventService.Publish(new BackupRequerySuggested(record.ScheduleId));
                }
                else {
                    _eventService.Publish(new TransferDatabaseRequerySuggestedEvent(this));
                }

                if (count > 0) {
                    _healthMetricService.AddHealthMetric(HealthMetrics.UploadRestarted.Errored, count, null, Serilog.Events.LogEventLevel.Information);
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileDiscovered, Pivots.FileDiscoveredSource.Errored, count);
                }

                return count;
            });
            return rows;
        }

        public int SkipUploadRecord(UploadRecord record, DateTimeOffset statusChangeDate) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            string transferName = record.GetTransferHealthMetricName();
            var newStatus = TransferStatus.Skipped;
            // As in RetryErroredRecord, only a row that is still Errored changes; here it becomes
            // Skipped with its counters cleared.
            var rows = TransactionWrite(conn => {
                var query =
                    $@"update uploads
                    set status = {(int) newStatus},
                        status_changed = {statusChangeDate.Ticks},
                        next_retry = null,
                        retries = 0,
                        retry_reason = {(int) default(RetryReason)},
                        error_code = 0,
                        retry_timer_start = null
                    where status = {(int) TransferStatus.Errored}
                        and schedule_id = ?
                        and id = {record.Id}";
                int updateAffectedCount = conn.Execute(query, record.ScheduleId);
                if (record.IsAutoSave() && updateAffectedCount > 0) {
                    record.Status = newStatus;
                    record.StatusChanged = statusChangeDate;
                    record.ErrorCode = TransferError.None;
                    record.NextRetry = null;
                    record.RetryReason = RetryReason.None;
                    record.RetryTimerStart = null;
                    UpdateAutoSaveRecord(conn, record);
                }

                return updateAffectedCount;
            });

            // The metric and event follow the write and are skipped when nothing changed.
            if (rows >= 1) {
                Enum pivot = record.IsAutoSave() ? HealthMetrics.BackupUploads.Skipped : HealthMetrics.Uploads.Skipped;
                App.AddHealthMetricWithDimensions(pivot, rows);
                _eventService.Publish(new UploadDatabaseSkippedRecordEvent(this));
            }

            return rows;
        }

        public int ResetSkippedUploadRecordToWaiting(UploadRecord record, DateTimeOffset statusChangeDate) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            var newStatus = TransferStatus.Waiting;
            // Only a row that is currently Skipped is moved back to Waiting.
            var rows = TransactionWrite(conn => {
                var query =
                    $@"update uploads
                    set status = {(int) newStatus},
                        status_changed = {statusChangeDate.Ticks},
                        next_retry = null,
                        retries = 0,
                        retry_reason = {(int) default(RetryReason)},
                        error_code = 0,
                        retry_timer_start = null
                    where status = {(int) TransferStatus.Skipped}
                        and schedule_id = ?
                        and id = {record.Id}";
                int updateAffectedCount = conn.Execute(query, record.ScheduleId);
                if (record.IsAutoSave() && updateAffectedCount > 0) {
                    record.Status = newStatus;
                    record.StatusChanged = statusChangeDate;
                    record.ErrorCode = TransferError.None;
                    record.NextRetry = null;
                    record.RetryReason = RetryReason.None;
                    record.RetryTimerStart = null;
                    UpdateAutoSaveRecord(conn, record);
                }

                return updateAffectedCount;
            });

            if (rows >= 1) {
                _eventService.Publish(new UploadDatabaseRequeueSkippedRecordEvent(this));
                Enum pivot = record.IsAutoSave() ? HealthMetrics.BackupUploads.ReAddSkippedRecords : HealthMetrics.Uploads.ReAddSkippedRecords;
                _healthMetricService.AddHealthMetric(pivot, rows, null, Serilog.Events.LogEventLevel.Information);
                // Counted in the funnel as newly discovered, with Skipped as the source.
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileDiscovered, Pivots.FileDiscoveredSource.Skipped, rows);
            }

            return rows;
        }

        /// <summary>
        /// Requeues every row held back by a possible iOS conflict, across all schedules that have
        /// such rows, in both tables.
        /// </summary>
        public int RetryIgnoredDueToPotentialConflictsWithiOSUploads() {
            // ScheduleInfo receives the distinct schedule_id values. No rows means there is
            // nothing to write.
            List<ScheduleInfo> scheduleIdsWithIgnoredDueToPotentialConflictWithiOSUploads = Read(conn =>
                                                                                      conn.Query<ScheduleInfo>("select distinct schedule_id from uploads where uploads.status = ?",
                                                                                                               TransferStatus
                                                                                                                   .IgnoredDueToPotentialConflictWithiOSUploads));
            if (!scheduleIdsWithIgnoredDueToPotentialConflictWithiOSUploads.Any()) {
                return 0;
            }

            var scheduleIds = scheduleIdsWithIgnoredDueToPotentialConflictWithiOSUploads.Select(i => i.ScheduleId).ToList();

            var numberOfRecordsUpdated = TransactionWrite(conn => {
                var now = DateTimeOffset.Now;
                var scheduleIdsParameters = string.Join(",", scheduleIds.Select(_ => "?"));
                var uploadsQuery =
                    "update uploads set status = ?, status_changed = ? where status = ? and  schedule_id in (" +
                    scheduleIdsParameters + ")";
                // One argument list serves both statements because their placeholders line up:
                // status, time, old status, then the schedule ids.
                var queryArgs = new List<object> { TransferStatus.Waiting, now, TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads };
                queryArgs.AddRange(scheduleIds);
                var count = conn.Execute(uploadsQuery, queryArgs.ToArray());
                if (count > 0) {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.IgnoredPossibleConflict, count, null, Serilog.Events.LogEventLevel.Information);
                }

                var backupQuery =
                    "update backup set status = ?, status_changed = ? where status = ? and schedule_id in (" +
                    scheduleIdsParameters + ")";
                // The backup count is not added to the returned number.
                conn.Execute(backupQuery, queryArgs.ToArray());
                return count;
            });
            return numberOfRecordsUpdated;
        }

        public int CancelPendingUpload() {
            // Manual uploads that are finishing a multipart upload are not canceled, so the
            // server-side completion can still finish.
            var uploadsCancelled = Write(conn => conn.Execute("update uploads set status = ?, status_changed = ? where status < ? and status <> ? and schedule_id = ?",
                                                              TransferStatus.Canceled,
                                                              DateTimeOffset.Now,
                                                              FinalizedTransferStatusStartValue,
                                                              TransferStatus.MultipartUploadCompleting,
                                                              "ManualUpload"));
            // Published whether or not any row was canceled.
            _eventService.Publish(new UploadDatabaseCancelPendingEvent(this));
            return uploadsCancelled;
        }

        public int SuspendUploadsForSchedule(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return UpdateUploadSuspendReason(UploadSuspendedReason.SchedulePaused, scheduleId);
        }

        public int ResumeUploadsForSchedule(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return UpdateUploadSuspendReason(UploadSuspendedReason.None, scheduleId);
        }

        public int SuspendAllUploads() {
            // With no schedule id, the local helper adds no schedule filter, so every scheduled
            // upload is paused. Manual uploads stay excluded by schedule_id <> ManualUpload.
            return UpdateUploadSuspendReason(UploadSuspendedReason.SchedulePaused);
        }

        /// <summary>
        /// Two passes. The first sets the reason on pending, non-Processing scheduled rows. The
        /// second also sends Processing rows back to Waiting. Manual uploads are never suspended.
        /// The returned value is the sum of both passes.
        /// </summary>
        private int UpdateUploadSuspendReason(UploadSuspendedReason reason, string scheduleId = null) {
            int updatedRecords = Write(conn => {
                // First pass: pending rows that are not Processing get the new reason and time,
                // and their status stays as it was.
                var (query, parameters) = AppendConditionForScheduleId("update uploads set status_changed = ?, suspended_reason = ? where status < ? and status <> ? and schedule_id <> ?",
                                                                     new List<object> {
                                                                         DateTimeOffset.Now,
                                                                         reason,
                                                                         FinalizedTransferStatusStartValue,
                                                                         TransferStatus.Processing,
                                                                         "ManualUpload"
                                                                     });
                return conn.Execute(query, parameters);
            });

            int updatedStatus = Write(conn => {
                // The second pass runs for both pause and resume, so resuming a schedule also
                // sends its Processing rows back to Waiting. Example: a resume with two Processing
                // rows includes them in the count but records no restart metric.
                var (query, parameters) = AppendConditionForScheduleId("update uploads set status = ?, status_changed = ?, suspended_reason = ? where status = ? and schedule_id <> ?",
                                                                     new List<object> {
                                                                         TransferStatus.Waiting,
                                                                         DateTimeOffset.Now,
                                                                         reason,
                                                                         TransferStatus.Processing,
                                                                         "ManualUpload"
                                                                     });
                return conn.Execute(query, parameters);
            });

            if (updatedStatus > 0 && reason == UploadSuspendedReason.SchedulePaused) {
                App.AddHealthMetric(HealthMetrics.UploadRestarted.Processing, updatedStatus, null, Serilog.Events.LogEventLevel.Information);
                App.AddHealthMetric(HealthMetrics.Generic.Placeholder_1, updatedStatus, null, Serilog.Events.LogEventLevel.Information);
            }

            // The passes pick disjoint rows, one excluding Processing and one taking only
            // Processing, so no row is counted twice.
            return updatedStatus + updatedRecords;

            (string, object[]) AppendConditionForScheduleId(string query, List<object> parameters) {
                // An empty string also means no schedule filter.
                if (string.IsNullOrEmpty(scheduleId)) {
                    return (query, parameters.ToArray());
                }

                query += " and schedule_id = ?";
                parameters.Add(scheduleId);
                return (query, parameters.ToArray());
            }
        }

        public int CleanupBackupAndUploadsTableForSchedule(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return TransactionWrite(conn => {
                return CleanupBackupAndUploadsTableForSchedule(scheduleId, conn);
            });
        }

        /// <summary>
        /// Deletes every row of the schedule in both tables, whatever its status, and returns the
        /// combined count.
        /// </summary>
        private int CleanupBackupAndUploadsTableForSchedule(string scheduleId, SQLiteConnection conn) {
            int cleanedRows = 0;

            cleanedRows += conn.Execute("delete from uploads where schedule_id = ?", scheduleId);
            cleanedRows += conn.Execute("delete from backup where schedule_id = ?", scheduleId);

            return cleanedRows;
        }

        /// <summary>
        /// Deletes rows of schedules that no longer exist, and rows whose path is outside their
        /// upload root, then re-applies each schedule's paused state. If the schedules manager is
        /// unavailable, nothing is touched.
        /// </summary>
        public int CleanupBackupAndUploadsTable() {
            var allScheduleRecords = _schedulesManager.TryInvoke()?.ListSchedules().ToList();

            IScheduleRecord[] schedulesArray = allScheduleRecords?.ToArray();
            if (schedulesArray == null) {
                return 0;
            }

            return TransactionWrite(conn => {
                int cleanedRows = 0;
                // With an empty schedule list the placeholder text is empty, and SQLite treats not
                // in () as true. Every non-manual upload and every backup row would then be
                // deleted.
                var placeholder = string.Join(",", schedulesArray.Select(_ => "?"));
                var uploadQuery = $"delete from uploads where schedule_id != ? and schedule_id not in ({placeholder})";
                // The first parameter is the ManualUpload id, followed by the schedule ids matched
                // to the placeholders.
                cleanedRows += conn.Execute(uploadQuery, new[] {"ManualUpload"}.Concat(schedulesArray.Select(x => x.ScheduleId)).ToArray());

                var backupQuery = $"delete from backup where schedule_id not in ({placeholder})";
                cleanedRows += conn.Execute(backupQuery, schedulesArray.Select(x => x.ScheduleId).ToArray());

                // remove upload records that are out of upload root
                cleanedRows += conn.Execute(@"delete from uploads where path not like upload_root || ?", "%");

                foreach (var schedule in schedulesArray) {
                    if (schedule.IsPaused) {
                        // These calls open their own writes while this transaction is running.
                        cleanedRows += SuspendUploadsForSchedule(schedule.ScheduleId);
                    }
                    else {
                        cleanedRows += ResumeUploadsForSchedule(schedule.ScheduleId);
                    }
                }

                // The total mixes deleted rows with rows that were suspended or resumed.
                return cleanedRows;
            });
        }

        public void UpdateExternalDrivePath(string scheduleId, string oldSchedulePath, string newSchedulePath) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }
            if (oldSchedulePath == null) {
                throw new ArgumentNullException(nameof(oldSchedulePath));
            }
            if (newSchedulePath == null) {
                throw new ArgumentNullException(nameof(newSchedulePath));
            }

            TransactionWrite(conn => {
                // The backup table keeps the normalized root, while uploads.upload_root receives
                // newSchedulePath exactly as passed.
                var normalizedSchedulePath = newSchedulePath.NormalizePathWithoutTrailingSlash();
                // Example for the path rewrite below: old root E:\Photos and new root F:\Photos.
                // The path E:\Photos\a.jpg becomes F:\Photos followed by substr from position 10,
                // giving F:\Photos\a.jpg.
                var oldNormalizedScehdulePath = oldSchedulePath.NormalizePathWithoutTrailingSlash();
                conn.Execute("update backup set schedule_path = ? where schedule_id = ? and schedule_path = ?;",
                    normalizedSchedulePath, scheduleId, oldNormalizedScehdulePath);
                // Replaces the old root prefix in every path. This assumes all of the schedule's
                // paths start with the old normalized root.
                conn.Execute("update uploads set upload_root = ?, path = ? || substr(path, length(?) + 1) where schedule_id = ?;",
                    newSchedulePath, normalizedSchedulePath, oldNormalizedScehdulePath, scheduleId);
                return true;
            });
        }

        /// <summary>
        /// Moves interrupted Processing and Retrying rows back to Waiting, either everywhere (null
        /// schedule id) or for one schedule. Retry counts are left as they are.
        /// </summary>
        public int ResetNonFinalizedToWaiting(string scheduleId = null) {
            int rows = TransactionWrite(conn => {
                // (? is NULL OR schedule_id = ?) binds scheduleId twice: null matches every
                // schedule, any other value matches only that schedule. The backup rows are
                // changed in memory and written back with UpdateAll, so the commit event can carry
                // the full rows.
                var backupRecords =
                    conn.Query<AutoSaveRecord>(@"select * from backup where (status = ? or status = ?) and (? is NULL OR schedule_id = ?)", TransferStatus.Processing,
                                               TransferStatus.Retrying, scheduleId, scheduleId);
                if (backupRecords.Any()) {
                    var changed = DateTimeOffset.Now;
                    foreach (var record in backupRecords) {
                        record.Status = TransferStatus.Waiting;
                        record.StatusChanged = changed;
                    }

                    var updated = conn.UpdateAll(backupRecords, true);
                    if (updated > 0) {
                        _backupEventService.Publish(backupRecords.ToCommitEvent());
                    }
                }

                // Processing and Retrying are reset by separate statements, so each can record its
                // own restart metric. Both statements clear retry_timer_start.
                int processingRows = conn.Execute(
                    "update uploads set status = ?, status_changed = ?, retry_timer_start = null where status = ? and (? is NULL OR schedule_id = ?)", TransferStatus.Waiting,
                    DateTimeOffset.Now, TransferStatus.Processing, scheduleId, scheduleId);
                if (processingRows > 0) {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.Processing, processingRows, null, Serilog.Events.LogEventLevel.Information);
                    App.AddHealthMetric(HealthMetrics.Generic.Placeholder_2, processingRows, null, Serilog.Events.LogEventLevel.Information);
                }

                int retryingRows = conn.Execute(
                    "update uploads set status = ?, status_changed = ?, retry_timer_start = null where status = ? and (? is NULL OR schedule_id = ?)", TransferStatus.Waiting,
                    DateTimeOffset.Now, TransferStatus.Retrying, scheduleId, scheduleId);
                if (retryingRows > 0) {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.Retrying, retryingRows, null, Serilog.Events.LogEventLevel.Information);
                }

                return processingRows + retryingRows;
            });

            // Published after the write even when no rows changed.
            _eventService.Publish(new UploadDatabaseResetProcessingEvent(this));

            return rows;
        }

        public bool ResetLocalId(UploadRecord record) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);
            var query =
                $"update uploads set local_id = null, retry_timer_start = null where path = ? and {destinationPredicate} and status < ?";
            // Clears local_id and the retry timer on every pending row of the path. The caller's
            // record is not changed.
            var updated = Write(conn => conn.Execute(query, record.Path, FinalizedTransferStatusStartValue) >= 1);
            return updated;
        }

        /// <summary>
        /// Generates a new 32-hex-character local id for every pending row of the path. The
        /// caller's record gets the id only if at least one row changed.
        /// </summary>
        public bool GenerateLocalId(ref UploadRecord record) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            var newLocalId = Guid.NewGuid().ToString("n");
            var now = DateTimeOffset.Now;

            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);

            var query =
                $"update uploads set local_id = ?, local_id_created = ?, retry_timer_start = null where path = ? and {destinationPredicate} and status < ?";
            // Copied into a local because a lambda cannot capture a ref parameter.
            var path = record.Path;
            var updated = Write(conn => conn.Execute(query, newLocalId, now, path, FinalizedTransferStatusStartValue) >= 1);

            if (updated) {
                record.LocalId = newLocalId;
                record.LocalIdCreated = now;
            }

            return updated;
        }

        /// <summary>
        /// Builds the upload query from the filters. cutOffDate defaults to MinValue, so every row
        /// passes that filter.
        /// </summary>
        public IReadOnlyCollection<UploadRecord> GetAll(
            DateTimeOffset cutOffDate = default,
            TransferStatus? transferStatus = null,
            TransferError? transferError = null,
            int? count = null,
            bool filterRetries = false,
            bool includeRetriableErrors = false,
            bool filterScheduleId = false,
            string scheduleId = "ManualUpload",
            UploadSuspendedReason? suspendedReason = null,
            FileSizeFilter? fileSizeFilter = null,
            OrderByClause? orderByClause = null,
            bool excludeDeferredUploads = false,
            bool excludeSkipped = false,
            TargetType? targetType = null,
            ContentType? contentType = null,
            int? offset = null,
            bool onlyVisible = false,
            string drive = null) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            if (includeRetriableErrors) {
                if (transferStatus == null || !transferStatus.Value.HasFlag(TransferStatus.Errored)) {
                    Assume.ShouldNotHappen("Should only pass true to includeRetriableErrors if the TransferStatus filter includes Errored items");
                }
            }

            if (transferError != null && (transferStatus == null || !transferStatus.Value.HasFlag(TransferStatus.Errored))) {
                Assume.ShouldNotHappen("TransferError can only have a value when TransferStatus is Errored");
            }

            var queryParams = new List<object>();
            StringBuilder querybuilder = new StringBuilder();
            querybuilder.Append("select * from uploads where status_changed >= ?");

            queryParams.Add(cutOffDate);
            if (filterRetries) {
                // Rows whose next_retry is still in the future are left out; the clock's current
                // time is bound for the comparison.
                querybuilder.Append(" and (next_retry is null or next_retry <= ?)");
                queryParams.Add(_clock.Now);
            }

            if (transferStatus != null) {
                // A flags value is expanded into one equality test per set member.
                var statuses = Enum.GetValues(typeof(TransferStatus))
                                   .Cast<TransferStatus>()
                                   .Where(s => transferStatus.Value.IsFlagSet(s)).Cast<int>().Select(s => $"status = {s}");

                // Example: Waiting | Processing gives and (status = w or status = p), with each
                // status written as its integer value.
                querybuilder.Append($" and ({string.Join(" or ", statuses)}");
                // The retriable-errors clause also closes the status parenthesis. Errors about
                // size changes and existing names are not retried.
                if (includeRetriableErrors) {
                    // SizeChangedBeforeUpload errors should not reset, because we don't want to upload files that keep changing size.
                    querybuilder.Append($" or (status = {(int) TransferStatus.Errored} and error_code not in ({(int) TransferError.SizeChangedBeforeUpload}, {(int) TransferError.FolderWithSameNameExists}, {(int) TransferError.FileWithSameNameExists})))");
                }
                else {
                    querybuilder.Append(")");
                }
            }

            if (transferError != null) {
                querybuilder.Append(" and error_code = ?");
                queryParams.Add(transferError);
            }

            if (targetType != null) {
                querybuilder.Append(" and type = ?");
                queryParams.Add(targetType);
            }

            if (contentType != null) {
                querybuilder.Append(" and content_type = ? ");
                queryParams.Add(contentType);
            }

            if (excludeSkipped) {
                /* we need this filter because we are consuming the method result and considering errored status as precondition to query status skipped and this is not the desired behaviour */
                querybuilder.Append(" and retry_reason <> ?");
                queryParams.Add(RetryReason.ContentTypeFiltered);
            }

            if (filterScheduleId) {
                querybuilder.Append(" and schedule_id = ?");
                queryParams.Add(scheduleId);
            }

            if (suspendedReason != null) {
                querybuilder.Append(" and suspended_reason = ?");
                queryParams.Add(suspendedReason);
            }

            if (fileSizeFilter != null) {
                if (fileSizeFilter == FileSizeFilter.LargeFile) {
                    // LargeFile selects sizes at or above FileSizeThreshold, and SmallFile selects
                    // sizes below it. The single threshold parameter serves either case.
                    querybuilder.Append(" and size >=  ?");
                }

                if (fileSizeFilter == FileSizeFilter.SmallFile) {
                    querybuilder.Append(" and size <  ?");
                }

                queryParams.Add(_appSettings.FileSizeThreshold);
            }

            if (excludeDeferredUploads) {
                querybuilder.Append(" and retry_reason <> ?");
                queryParams.Add(RetryReason.DeferredUploads);
            }

            if (onlyVisible) {
                // Uses the visibility flag that migration 18 added and that CollapseFolder
                // changes.
                querybuilder.Append(" and is_visible = 1");
            }

            if (drive != null) {
                var schedulesDb = Locator.Current.GetService<ISchedulesDatabase>();
                // An empty drive string selects schedules with no drive. When no schedule matches,
                // the drive filter is dropped entirely.
                List<string> ids = schedulesDb.SchedulesInDrive(drive == "" ? null : drive).Select(s => s.ScheduleId).ToList();
                if (ids.Count > 0) {
                    var filterIdsForInClause = string.Join(",", ids.Select(_ => "?"));
                    querybuilder.Append($@" AND schedule_id IN ({filterIdsForInClause}) ");
                    queryParams.AddRange(ids);
                }
            }

            if (orderByClause != null) {
                // The column name is bound as a parameter, so it becomes a constant string value
                // and does not change the row order.
                querybuilder.Append($" order by ? {(orderByClause.Value.Order == Order.Ascending ? "asc" : "desc")}");
                queryParams.Add(orderByClause.Value.ColumnName);
            }

            if (count != null) {
                // Example: count 50 with offset 100 gives limit ? offset ?. Offset alone gives
                // limit -1 offset ?.
                querybuilder.Append(" limit ?");
                queryParams.Add(count.Value);
            }

            if (offset != null) {
                // SQLite needs a LIMIT before OFFSET. -1 means no limit.
                if (count == null) {
                    querybuilder.Append(" limit -1 ");
                }

                querybuilder.Append(" offset ?");
                queryParams.Add(offset.Value);
            }

            return Read(conn => conn.Query<UploadRecord>(querybuilder.ToString(), queryParams.ToArray()))
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetAll)}' is null.");
        }

        /// <summary>
        /// Null arguments mean no filter. An empty status list matches nothing.
        /// </summary>
        public int CountAll(string scheduleId = null, TargetType? targetType = null, IEnumerable<TransferStatus> transferStatus = null, TransferError? transferError = null,
                            RetryReason? retryReason = null, string drive = null) {
            // Each filter narrows the same TableQuery, and Count runs one counting query that
            // combines all of the conditions.
            int count = Read(conn => {
                var query = conn.Table<UploadRecord>();

                if (scheduleId != null) {
                    query = query.Where(record => record.ScheduleId == scheduleId);
                }

                if (targetType != null) {
                    query = query.Where(record => record.TargetType == targetType);
                }

                if (transferStatus != null) {
                    // Typed as a sequence: on an array, C# 14 binds Contains to the span overload,
                    // which the query cannot turn into SQL (it names op_Implicit as a function).
                    IEnumerable<TransferStatus> transferStatusEnumerable = transferStatus as TransferStatus[] ?? transferStatus.ToArray();
                    query = query.Where(record => transferStatusEnumerable.Contains(record.Status));
                }

                if (transferError != null) {
                    query = query.Where(record => record.ErrorCode == transferError);
                }

                if (retryReason != null) {
                    query = query.Where(record => record.RetryReason == retryReason);
                }

                if (drive != null) {
                    var schedulesDb = Locator.Current.GetService<ISchedulesDatabase>();
                    List<string> ids = schedulesDb.SchedulesInDrive(drive == "" ? null : drive).Select(s => s.ScheduleId).ToList();
                    // Unlike GetAll, the drive filter is applied here even when the drive has no
                    // schedules.
                    query = query.Where(record => ids.Contains(record.ScheduleId));
                }

                return query.Count();
            });

            return count;
        }

        public IEnumerable<BackupTransferStatsValue> GetGlobalStatsWithMultipart() {
            var results = Read(conn => {
                // The SQL is rebuilt on every call, so the multipart minimum from settings is
                // current. The simplification flag stays as it was fixed at construction.
                var stats = conn.Query<BackupTransferStatsValue>(GenerateGlobalStatsQueryWithMultipart());
                return stats;
            });
            return results ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetGlobalStatsWithMultipart)}' is null.");
        }

        public int GetRemainingFilesAndFoldersCount(bool filterScheduleId = false, string scheduleId = "ManualUpload", DateTimeOffset cutOffDate = default) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // The public overload always counts only rows whose suspended_reason is None.
            return Read(conn =>
                            GetRemainingFilesAndFoldersCount(conn, filterScheduleId, scheduleId, cutOffDate, UploadSuspendedReason.None));
        }

        private int GetRemainingFilesAndFoldersCount(SQLiteConnection conn, bool filterScheduleId = false,
                                                     string scheduleId = "ManualUpload",
                                                     DateTimeOffset cutOffDate = default, UploadSuspendedReason suspendedReason = UploadSuspendedReason.None) {
            var querybuilder = new StringBuilder(
                "select count(*) from uploads where status < ? and suspended_reason = ?");

            var args = new List<object>
                {FinalizedTransferStatusStartValue, suspendedReason};

            if (filterScheduleId) {
                querybuilder.Append(" and schedule_id = ?");
                args.Add(scheduleId);
            }

            // MinValue means no cutoff, so status_changed is filtered only when a later date is
            // given.
            if (cutOffDate > DateTimeOffset.MinValue) {
                querybuilder.Append(" and status_changed >= ? ");
                args.Add(cutOffDate);
            }

            DateTimeOffset now = _clock.Now;
            // Example: a pending row due to retry in six months is counted; one due in thirteen
            // months is not.
            DateTimeOffset oneYearFromNow = now.AddYears(1);
            // Rows whose next retry is more than a year away are left out of the count.
            querybuilder.Append(" and (next_retry is null or next_retry <= ?)");
            args.Add(oneYearFromNow);

            return conn.ExecuteScalar<int>(querybuilder.ToString(), args.ToArray());
        }

        public TransferRemainingStats GetTransferRemainingStats(bool filterScheduleId = false, string scheduleId = "ManualUpload",
                                                                DateTimeOffset cutOffDate = default, UploadSuspendedReason? suspendedReason = null) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // The public overload keeps the private defaults: deferred uploads stay in, and rows
            // filtered by content type are left out.
            return Read(conn => GetTransferRemainingStats(conn, filterScheduleId, scheduleId, cutOffDate, suspendedReason))
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetTransferRemainingStats)}' is null.");
        }

        private TransferRemainingStats GetTransferRemainingStats(
            SQLiteConnection conn,
            bool filterScheduleId = false, string scheduleId = "ManualUpload",
            DateTimeOffset cutOffDate = default, UploadSuspendedReason? suspendedReason = null, bool excludeDeferredUploads = false, bool excludeSkipped = true) {
            // total() returns 0.0 on an empty set, so the single aggregate row always exists for
            // Single().
            var querybuilder = new StringBuilder($@"select count() as 'TransferRemainingCount', total(size) as 'TransferRemainingBytes' from uploads where status < ?");

            var args = new List<object> {FinalizedTransferStatusStartValue};
            if (filterScheduleId) {
                querybuilder.Append(" and schedule_id = ?");
                args.Add(scheduleId);
            }

            if (suspendedReason != null) {
                querybuilder.Append(" and suspended_reason = ?");
                args.Add(suspendedReason);
            }

            if (cutOffDate > DateTimeOffset.MinValue) {
                querybuilder.Append(" and status_changed >= ?");
                args.Add(cutOffDate);
            }

            if (excludeDeferredUploads) {
                querybuilder.Append(" and retry_reason <> ?");
                args.Add(RetryReason.DeferredUploads);
            }

            if (excludeSkipped) {
                /* we need this filter because we are consuming the method result and considering errored status as precondition to query status skipped and this is not the desired behaviour */
                querybuilder.Append(" and retry_reason <> ?");
                args.Add(RetryReason.ContentTypeFiltered);
            }

            return conn.Query<TransferRemainingStats>(querybuilder.ToString(), args.ToArray()).Single();
        }

        /// <summary>
        /// Builds a SQL text fragment. A null, blank or root destination also matches rows stored
        /// with no destination. The wait on the root-node call blocks the caller.
        /// </summary>
        private string GetDestinationNodeIdPredicate(string destinationNodeId) {
            string rootNodeId = _nodeService.GetRootNode().Result?.NodeId;
            // ManualUpload or ReMounting uploads will pass in a destinationNodeId = null, and we need
            // to also select the records from the database where destinationNodeId = rootNodeId
            if (string.IsNullOrWhiteSpace(destinationNodeId) || destinationNodeId == rootNodeId) {
                // Values are quoted with doubled single quotes. A null root becomes an empty
                // string.
                return $"(destination_node_id is null or destination_node_id = '{EscapeSqlStringLiteral(rootNodeId)}')";
            }

            // Example: destination abc gives destination_node_id = 'abc'. Null, blank or the root
            // id R gives (destination_node_id is null or destination_node_id = 'R').
            return $"destination_node_id = '{EscapeSqlStringLiteral(destinationNodeId)}'";
        }

        private static string EscapeSqlStringLiteral(string value) {
            // Example: a'b becomes a''b, and null becomes an empty string.
            return value?.Replace("'", "''") ?? string.Empty;
        }

        public bool HasCompletedVideoUploads() {
            return Read(conn => {
                // Completed or ignored files are selected in SQL; the path type is then checked in
                // memory, and the loop stops at the first video.
                var completedRecords = conn.Table<UploadRecord>().Where(r =>
                    r.TargetType == TargetType.File && (r.Status == TransferStatus.Completed || r.Status == TransferStatus.Ignored));
                foreach (var record in completedRecords) {
                    if (record.Path.IsVideoType()) {
                        return true;
                    }
                }

                return false;
            });
        }

        public IEnumerable<UploadRecord> GetCompletingMultipartUploads(int limit) {
            // No schedule filter is applied, so completing uploads of every schedule are returned,
            // up to limit, leaving out rows whose next retry is still ahead.
            return GetAll(transferStatus: TransferStatus.MultipartUploadCompleting, filterRetries: true, count: limit)
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetCompletingMultipartUploads)}' is null.");
        }

        public IEnumerable<UploadRecord> GetManualMultipartUploads() {
            // filterScheduleId with the default id restricts this to ManualUpload rows. Every
            // status is loaded, and the status check happens in memory.
            var queryForLargeFilesWithoutErrors = GetAll(filterScheduleId: true, fileSizeFilter: FileSizeFilter.LargeFile)
                                                  ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetManualMultipartUploads)}' is null.");
            // Only large files that already have a node id and an upload id, and have not started
            // completing, are returned.
            return queryForLargeFilesWithoutErrors.Where(record => record.NodeId != null && record.UploadId != null && record.Status < TransferStatus.Completing);
        }

        public IEnumerable<UploadRecord> GetScheduledMultipartUploads(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            var queryForLargeFilesWithoutErrors = GetAll(filterScheduleId: true, scheduleId: scheduleId, fileSizeFilter: FileSizeFilter.LargeFile)
                                                  ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetScheduledMultipartUploads)}' is null.");
            // The same node, upload and status checks as GetManualMultipartUploads, applied to one
            // schedule's large files.
            return queryForLargeFilesWithoutErrors.Where(record => record.NodeId != null && record.UploadId != null && record.Status < TransferStatus.Completing);
        }

        public void CollapseFolder(UploadRecord record) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // Two separate writes: the folder row first, then the rows beneath it.
            UpdateFolderExpandedStatus(record);
            ChangeChildrenItemsVisibility(record);
        }

        private void UpdateFolderExpandedStatus(UploadRecord record) {
            const string updateCmd = @"UPDATE uploads SET is_expanded = ? WHERE id = ?";
            // Stores the record's in-memory IsExpanded, so the record has to carry the wanted
            // state before CollapseFolder is called.
            Write(conn => conn.Execute(updateCmd, record.IsExpanded, record.Id));
        }

        /// <summary>
        /// Children are found by path prefix on text. A sibling whose name starts with the folder's
        /// name also matches.
        /// </summary>
        private void ChangeChildrenItemsVisibility(UploadRecord record) {
            string changeChildrenVisibility =
                @"UPDATE uploads
                          SET is_visible = ?,
                              is_expanded = ?
                          WHERE LENGTH(path) > LENGTH(?)
                            AND SUBSTR(path, 0, LENGTH(?) + 1) = ?";
            // SQLite's substr with start 0 returns one character fewer than requested, so
            // SUBSTR(path, 0, LENGTH(p) + 1) is the first LENGTH(p) characters. Example: folder
            // C:\A matches C:\A\b.jpg and also C:\AB. The matched rows get is_visible and
            // is_expanded equal to the folder's IsExpanded.
            Write(conn => conn.Execute(changeChildrenVisibility, record.IsExpanded, record.IsExpanded, record.Path, record.Path, record.Path));
        }

        public int SetAllRecordsToVisible() {
            // There is no WHERE clause: every row of every schedule is reset.
            string cmd = @"UPDATE uploads SET is_visible = 1, is_expanded = 1";
            int affectedRows = Write(conn => conn.Execute(cmd));
            return affectedRows;
        }

        public IEnumerable<AutoSaveRecord> GetRecordsForScheduleId(string scheduleId, string childrenOfRelativePath = null) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            string selectQuery = "select * from backup where schedule_id = ?";
            var queryArgs = new List<object> { scheduleId };
            if (!String.IsNullOrWhiteSpace(childrenOfRelativePath)) {
                // Matches the path itself and anything that starts with it.
                selectQuery += " AND (relative_path = ? or relative_path like ? || '%')";
                // Example: photos matches photos itself, photos/x and also photos2.
                queryArgs.Add(childrenOfRelativePath);
                queryArgs.Add(childrenOfRelativePath);
            }

            return Read(conn => conn.Query<AutoSaveRecord>(selectQuery, queryArgs.ToArray()).AsReadOnly())
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetRecordsForScheduleId)}' is null.");
        }

        public bool SaveAutoSaveRecord(UploadRecord uploadRecord, AutoSaveRecord autoSaveRecord) {
            if (uploadRecord == null) {
                throw new ArgumentNullException(nameof(uploadRecord));
            }

            if (autoSaveRecord == null) {
                throw new ArgumentNullException(nameof(autoSaveRecord));
            }

            // The upload row is saved first. Success depends only on the backup row being written.
            bool success = TransactionWrite(conn => {
                InternalSaveUploadRecord(uploadRecord, conn);
                return InternalSaveAutoSaveRecord(autoSaveRecord, conn);
            }) == 1;

            if (success) {
                _backupEventService.Publish(autoSaveRecord.ToCommitEvent());
            }

            return success;
        }

        public bool DeleteAutoSaveRecord(AutoSaveRecord record) {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // Deletes by primary key; only exactly one removed row counts as success.
            bool result = Write(conn => conn.Delete(record)) == 1;
            if (result) {
                _backupEventService.Publish(record.ToDeleteEvent());
            }

            return result;
        }

        public int DeleteAutoSaveRecords(IEnumerable<AutoSaveRecord> records) {
            if (records == null) {
                throw new ArgumentNullException(nameof(records));
            }

            if (!records.Any()) {
                return 0;
            }

            // Ids are joined into the SQL text. Events are published per schedule even if fewer
            // rows were deleted.
            string deleteQuery = "delete from backup where id in (" + String.Join(",", records.Select(x => x.Id)) + ")";
            int rowsAffected = Write(conn => conn.Execute(deleteQuery));
            // The sequence is enumerated three times (Any, the id list and GroupBy), so a lazily
            // built one is evaluated each time.
            foreach (var group in records.GroupBy(r => r.ScheduleId)) {
                _backupEventService.Publish(group.ToDeleteEvent());
            }

            return rowsAffected;
        }

        public int DeleteAutoSaveRecordsForScheduleId(string scheduleId) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            int rowsDeleted = Write(conn => {
                return conn.Execute(@"delete from backup where schedule_id = ?", scheduleId);
            });

            // The requery hint is published only when the delete removed something.
            if (rowsDeleted > 0) {
                _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
            }

            return rowsDeleted;
        }

        public int DeleteAutoSaveRecordsByLocalPath(string currentPath, string schedulePath, string scheduledId) {
            if (currentPath == null) {
                throw new ArgumentNullException(nameof(currentPath));
            }

            if (schedulePath == null) {
                throw new ArgumentNullException(nameof(schedulePath));
            }

            if (scheduledId == null) {
                throw new ArgumentNullException(nameof(scheduledId));
            }

            // Records are found in this read and deleted by a separate write in
            // DeleteAutoSaveRecords.
            List<AutoSaveRecord> recordsToDelete = Read(conn => {
                // The current path relative to the schedule folder, as the records keep it, and
                // everything under it.
                var relativePath = currentPath.Replace(PathEx.NormalizePathWithTrailingSlash(schedulePath), string.Empty);
                // Example: if the normalized schedule path is C:\Pics\ and the current path is
                // C:\Pics\Trips\a, the relative path is Trips\a, and the query matches Trips\a
                // itself or anything under Trips\a\.
                return conn.Query<AutoSaveRecord>(@"select * from backup where schedule_path = ? and (relative_path = ? or relative_path like ? || '%') and schedule_id = ?", schedulePath,
                                                  relativePath, PathEx.NormalizePathWithTrailingSlash(relativePath), scheduledId);
            });

            return DeleteAutoSaveRecords(recordsToDelete);
        }

        public IReadOnlyCollection<AutoSaveRecord> GetCurrentDirectoryAndImmediateChildrenRecords(string scheduleId, string parentPath) {
            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            if (parentPath == null) {
                throw new ArgumentNullException(nameof(parentPath));
            }

            return Read(conn => {
                // Example with \ as separator and parentPath C:\S: a row with schedule_path C:\S
                // and an empty relative_parent_path builds C:\S\, which is trimmed to C:\S and
                // returned as a child. The schedule root row, whose relative_path is empty,
                // matches the first clause the same way.
                return conn.Query<AutoSaveRecord>(ImmediateChildrenRecordsBaseQuery,
                                                  scheduleId, PathEx.DirectorySeparatorString, PathEx.DirectorySeparatorString, parentPath, 
                                                  PathEx.DirectorySeparatorString, PathEx.DirectorySeparatorString, parentPath)
                           .AsReadOnly();
            }) ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetCurrentDirectoryAndImmediateChildrenRecords)}' is null.");
        }

        private IEnumerable<AutoSaveRecord> InnerGetAutoSaveRecordsByPath(string[] pathList, string scheduleId) {
            if (pathList.Length == 0) {
                return Enumerable.Empty<AutoSaveRecord>();
            }

            // One placeholder per path. The separator is written into the SQL text rather than
            // bound.
            var inClause = string.Join(",", Enumerable.Repeat("?", pathList.Length));
            string selectByPathQuery =
                $@"
                SELECT * FROM backup
                WHERE
                    schedule_id = ?
                    AND rtrim(schedule_path || '{PathEx.DirectorySeparatorString}' || relative_path, '{PathEx.DirectorySeparatorString}' ) IN ({inClause})
            ";

            // The schedule id goes first to match the first placeholder, followed by the paths in
            // their given order.
            var args = new object[pathList.Length + 1];
            args[0] = scheduleId;
            Array.Copy(pathList, 0, args, 1, pathList.Length);

            return Read(conn => conn.Query<AutoSaveRecord>(selectByPathQuery, args));
        }

        public IReadOnlyCollection<AutoSaveRecord> GetAutoSaveRecordsByPath(IEnumerable<string> paths, string scheduleId) {
            if (paths == null) {
                throw new ArgumentNullException(nameof(paths));
            }

            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // 998 paths per query plus the schedule id stays under SQLite's 999-parameter limit.
            return paths.Batch(999 - 1)
                        .Select(batch => InnerGetAutoSaveRecordsByPath(batch.ToArray(), scheduleId))
                        .SelectMany(x => x)
                        .ToList()
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(GetAutoSaveRecordsByPath)}' is null.");
        }

        [JetBrains.Annotations.CanBeNull]
        public AutoSaveRecord GetAutoSaveRecordByLocalPath(string path, string scheduleId) {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }

            if (scheduleId == null) {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // The path is normalized without a trailing slash before it is matched.
            return Read(conn => GetAutoSaveRecordByLocalPath(conn, path.NormalizePathWithoutTrailingSlash(), scheduleId));
        }

        public int SaveAutoSaveRecords(IEnumerable<UploadRecord> uploadRecords, IEnumerable<AutoSaveRecord> autoSaveRecords) {
            if (uploadRecords == null) {
                throw new ArgumentNullException(nameof(uploadRecords));
            }

            if (autoSaveRecords == null) {
                throw new ArgumentNullException(nameof(autoSaveRecords));
            }

            var committedRecords = new List<AutoSaveRecord>();
            var successCount = TransactionWrite(conn => {
                // Upload rows are saved first and their results are ignored; only the backup rows
                // decide the returned count.
                foreach (var uploadRecord in uploadRecords) {
                    InternalSaveUploadRecord(uploadRecord, conn);
                }

                // Where runs the save for each record as AddRange enumerates it, so
                // committedRecords ends up holding exactly the backup rows that were written.
                committedRecords.AddRange(autoSaveRecords.Where(autoSaveRecord => InternalSaveAutoSaveRecord(autoSaveRecord, conn) == 1));
                return committedRecords.Count;
            });

            if (successCount > 0) {
                // One commit event covers all written rows and is published after the write.
                _backupEventService.Publish(committedRecords.ToCommitEvent());
            }

            return successCount;
        }

        /// <summary>
        /// Update depends on record.Id matching the existing row, because the lookup here does not
        /// copy it.
        /// </summary>
        protected static int InternalSaveAutoSaveRecord(AutoSaveRecord record, SQLiteConnection conn) {
            return !conn.Table<AutoSaveRecord>().Where(x => x.SchedulePath == record.SchedulePath
                                          && x.RelativePath == record.RelativePath
                                          && x.ScheduleId == record.ScheduleId).Any() ? conn.Insert(record) : conn.Update(record);
        }

        private static AutoSaveRecord GetAutoSaveRecordByLocalPath(SQLiteConnection conn, string path, string scheduleId) {
            // A row with an empty relative path stands for the schedule root itself.
            return conn.Query<AutoSaveRecord>(@"select * from backup where schedule_id = ? and (schedule_path = ? or schedule_path || ? || relative_path = ?)",
                                              scheduleId, path, Path.DirectorySeparatorChar.ToString(), path).FirstOrDefault();
        }

        private void UpdateAutoSaveRecordWithNode(SQLiteConnection conn, UploadRecord record, Node node) {
            // Normalized so the path compares equal to the schedule path and relative path joined
            // in SQL.
            string path = record.Path.NormalizePathWithoutTrailingSlash();
            // node_parents is stored as JSON of node.Parents, and content_version is null when the
            // node has no content properties. The row is matched the same way as in
            // UpdateAutoSaveRecord: an empty or null relative_path stands for the schedule root.
            var recordsUpdated =
                conn.Execute(@"update backup
                                         set status = ?, status_changed = ?, error_code = ?, retry_reason = ?,
                                             node_id = ?, version = ?, node_parents = ?, content_version = ?, cloud_name = ?
                                         where schedule_id = ? and ? = (case when (relative_path = '' or relative_path is null) then schedule_path else schedule_path || ? || relative_path end)",
                record.Status, record.StatusChanged, record.ErrorCode, record.RetryReason, node.NodeId, node.Version, JsonConvert.SerializeObject(node.Parents), node.ContentProperties?.Version, node.Name,
                record.ScheduleId, path, PathEx.DirectorySeparatorString);
            if (recordsUpdated > 0) {
                RaiseUpdateChangeEventsForRecordByPath(conn, record, path);
            }
        }

        private int UpdateAutoSaveRecord(SQLiteConnection conn, UploadRecord record) {
            string path = record.Path.NormalizePathWithoutTrailingSlash();
            var recordsUpdated =
                conn.Execute(@"update backup
                                         set status = ?, status_changed = ?, error_code = ?, retry_reason = ?
                                         where schedule_id = ? and ? = (case when (relative_path = '' or relative_path is null) then schedule_path else schedule_path || ? || relative_path end)",
                record.Status, record.StatusChanged, record.ErrorCode, record.RetryReason, record.ScheduleId, path, PathEx.DirectorySeparatorString);
            if (recordsUpdated > 0) {
                RaiseUpdateChangeEventsForRecordByPath(conn, record, path);
            }

            // The callers in this class ignore this count.
            return recordsUpdated;
        }

        private void RaiseUpdateChangeEventsForRecordByPath(SQLiteConnection conn, UploadRecord record, string path) {
            // Re-reads the rows on the same connection, so the event carries the values that were
            // just stored.
            var changedBackupRecords =
                conn.Query<AutoSaveRecord>(
                    @"select * from backup
                                                  where schedule_id = ? and ? = (case when (relative_path = '' or relative_path is null) then schedule_path else schedule_path || ? || relative_path end)",
                    record.ScheduleId, path, PathEx.DirectorySeparatorString);
            if (changedBackupRecords.Any()) {
                // Rows filtered out by content type are reported to listeners as deleted rather
                // than updated.
                if (record.RetryReason == RetryReason.ContentTypeFiltered) {
                    _backupEventService.Publish(changedBackupRecords.ToDeleteEvent());
                }
                else {
                    _backupEventService.Publish(changedBackupRecords.ToCommitEvent());
                }
            }
        }
    }
}
