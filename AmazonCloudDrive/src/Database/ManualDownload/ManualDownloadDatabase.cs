/*
 * Keeps a per-customer SQLite table of manual download records and settings, and moves each record
 * through transfer statuses with guarded SQL updates. Any status value below Completed counts as
 * not yet finalized, and most updates only touch such rows, so a finished record is never moved
 * back. Status changes to single records run inside transaction writes, and each changed row is
 * then published as a download status event. Bulk operations (clear, retry, cancel, reset) publish
 * one database-level event instead. The rest serves the download view: paging, counts, stats,
 * folder expand and visibility flags, and a migration that fills parent paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualDownload;
using Serilog;
using Serilog.Events;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualDownload
{
    public class ManualDownloadDatabase : TransferDatabase, IManualDownloadDatabase
    {
        private readonly IAppSettings _appSettings;
        private readonly IEventService _eventService;
        private readonly ITransferEventService _transferEventService;
        /// <summary>
        /// Base file name; the constructor passes it through the customer info to get a
        /// per-customer file name under the database storage path.
        /// </summary>
        private const string DatabaseName = "download.db";

        /// <summary>
        /// Boundary between live and finalized statuses: queries treat status &lt; this value as
        /// pending and status &gt;= this value as finished, so the enum order of TransferStatus
        /// matters.
        /// </summary>
        public static readonly TransferStatus FinalizedTransferStatusStartValue = TransferStatus.Completed;

        /// <summary>
        /// Builds one row of paired count and byte totals per status bucket, using the enum's
        /// integer values. Processing, Retrying and ReusingExisting are in progress; Completed,
        /// Downloaded and Ignored are completed. Statuses in no bucket are not counted. The
        /// trailing "where 1=1" lets GetGlobalStats append an "and" clause without checking for an
        /// existing condition.
        /// </summary>
        private static readonly string GlobalStatsQuery = $"\n            " +
                                                  $"select " +
                                                  $"sum(case when d.status = {(int)TransferStatus.Processing} or d.status = {(int)TransferStatus.Retrying} or d.status = {(int)TransferStatus.ReusingExisting} then 1 else 0 end) as {nameof(TransferStatsValue.InProgressCount)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Processing} or d.status = {(int)TransferStatus.Retrying} or d.status = {(int)TransferStatus.ReusingExisting} then d.size else 0 end) as {nameof(TransferStatsValue.InProgressBytes)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Waiting} then 1 else 0 end) as {nameof(TransferStatsValue.QueuedCount)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Waiting} then d.size else 0 end) as {nameof(TransferStatsValue.QueuedBytes)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Errored} then 1 else 0 end) as {nameof(TransferStatsValue.FailedCount)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Errored} then d.size else 0 end) as {nameof(TransferStatsValue.FailedBytes)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Completed} or d.status = {(int)TransferStatus.Downloaded} or d.status = {(int)TransferStatus.Ignored} then 1 else 0 end) as {nameof(TransferStatsValue.CompletedCount)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Completed} or d.status = {(int)TransferStatus.Downloaded} or d.status = {(int)TransferStatus.Ignored} then d.size else 0 end) as {nameof(TransferStatsValue.CompletedBytes)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Canceled} then 1 else 0 end) as {nameof(TransferStatsValue.CanceledCount)}," +
                                                  $"sum(case when d.status = {(int)TransferStatus.Canceled} then d.size else 0 end) as {nameof(TransferStatsValue.CanceledBytes)} " +
                                                  $"from downloads d " +
                                                  $"where 1=1";

        public ManualDownloadDatabase(
            ICustomerInfo customer,
            IAppInfo appInfo,
            IAppSettings appSettings,
            IEventService eventService,
            ITransferEventService transferEventService,
            string? databasePath = null)
        {
            if (customer == null) {
                throw new ArgumentNullException(nameof(customer));
            }

            if (appInfo == null) {
                throw new ArgumentNullException(nameof(appInfo));
            }

            if (appSettings == null) {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (eventService == null) {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (transferEventService == null) {
                throw new ArgumentNullException(nameof(transferEventService));
            }

            _appSettings = appSettings;
            _eventService = eventService;
            _transferEventService = transferEventService;
            // A null, empty or blank path falls back to the default file location.
            if (String.IsNullOrWhiteSpace(databasePath)) {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customer.GetCustomerDatabaseFileName(DatabaseName));
            }

            // Only auto-create containing directory for absolute path databases that we know will be on disk.
            if (databasePath != InMemoryDatabase) {
                // GetParent can return null for a root path, and the null-conditional call then
                // skips creating anything.
                Directory
                    .GetParent(databasePath)
                    ?.Create();
            }

            // Opens read-write and creates the file if it does not exist.
            Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        /// <summary>
        /// Raising this needs a matching migration case that brings the previous version up to it.
        /// </summary>
        protected override int LatestDatabaseVersion => 3;

        /// <summary>
        /// Each case hands migrate a step that changes the schema and returns the version the
        /// schema is at afterwards.
        /// </summary>
        protected override void MigrateDatabase(
            int fromVersion,
            Action<Func<SQLiteConnection, int>> migrate)
        {
            switch (fromVersion)
            {
                // From 0: Create initial database, latest version.

                case 0:
                    // A new database gets both tables straight from their mapped types, so it is
                    // already at the latest version and skips the later cases.
                    migrate((conn) => {
                        conn.CreateTable<DownloadRecord>();
                        conn.CreateTable<SettingRecord>();

                        return LatestDatabaseVersion;
                    });
                    break;

                // 1) First revision of the table, which added retry info
                case 1:
                    // Version 1 to 2: adds the retry columns to the existing downloads table.
                    migrate((conn) => {
                        var map = conn.GetMapping<DownloadRecord>();

                        conn.Execute($"alter table {map.TableName} add column next_retry bigint");
                        conn.Execute($"alter table {map.TableName} add column retry_reason integer");

                        return 2;
                    });
                    break;

                // 2) Second revision, which adds parent path column, is_visible and is_expanded and add index on parent path
                case 2:
                    // Version 2 to 3: adds the view columns, indexes parent_path and backfills it
                    // for existing rows.
                    migrate((conn) => {
                        var map = conn.GetMapping<DownloadRecord>();
                        conn.Execute($"alter table {map.TableName} add column parent_path varchar");
                        conn.Execute($"alter table {map.TableName} add column is_expanded integer");
                        conn.Execute($"alter table {map.TableName} add column is_visible integer");

                        conn.Execute("create index IF NOT EXISTS IX_downloads_parent_path on downloads(parent_path)");
                        FillParentPathColumn(conn);

                        return 3;
                    });

                    break;
            }
        }

        /// <summary>
        /// Checks that the columns of both tables match their mapped types once migration has
        /// finished.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            EnsureColumnsMatch<DownloadRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }

        /// <summary>
        /// Backfills parent_path, is_expanded and is_visible in pages of 1000 rows and returns how
        /// many rows were visited. Rows that get a non-null parent path drop out of the
        /// "parent_path IS null" filter, so the offset only moves past rows that stay null.
        /// Example: a page of 1000 where 3 paths have no directory part gives offset 3 for the next
        /// query, which skips exactly those 3 rows.
        /// </summary>
        protected int FillParentPathColumn(SQLiteConnection conn)
        {
            var currentOffset = 0;
            const int pageSize = 1000;
            var map = conn.GetMapping<DownloadRecord>();
            string selectQuery = $"SELECT * FROM {map.TableName} WHERE parent_path IS null LIMIT ? OFFSET ?";
            string updateQuery = $"UPDATE {map.TableName} SET " +
                                 $" parent_path = ?," +
                                 $" is_expanded = 1," +
                                 $" is_visible = 1" +
                                 $" WHERE node_id = ?";

            var totalRows = 0;
            List<DownloadRecord>? currentBatch = conn.Query<DownloadRecord>(selectQuery, pageSize, currentOffset);
            Stopwatch migrateTime = Stopwatch.StartNew();
            while (currentBatch is { Count: > 0 }) {
                var stillEmpty = 0;
                foreach (var download in currentBatch) {
                    var parentPath = Path.GetDirectoryName(download.Path);
                    // GetDirectoryName returns null for a root or empty path; the update then
                    // stores null, the row still matches the select, and it must be counted to be
                    // skipped.
                    if (conn.Execute(updateQuery, parentPath, download.NodeId) == 0 || parentPath == null) {
                        stillEmpty++;
                    }
                    totalRows++;
                }

                // Advancing by the full page size would skip rows, because updated rows no longer
                // appear in the select.
                currentOffset += stillEmpty;
                currentBatch = conn.Query<DownloadRecord>(selectQuery, pageSize, currentOffset);
            }
            migrateTime.Stop();
            var time = migrateTime.ElapsedMilliseconds;
            // Row count and elapsed milliseconds are reported as health metrics once the loop
            // ends.
            App.AddHealthMetric(HealthMetrics.Downloads.MigratedRows, totalRows, null, LogEventLevel.Information);
            App.AddHealthMetric(HealthMetrics.Downloads.MigratedTime, time, null, LogEventLevel.Information);
            return totalRows;
        }

        /// <summary>
        /// Returns an enumerator bound to this database.
        /// </summary>
        public IEnumerator<DownloadRecord> GetEnumerator()
        {
            return new ManualDownloadDatabaseEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds a download record to the database.
        /// If a not yet finalized record with the same path exists, <paramref name="record"/> takes over its
        /// <see cref="DownloadRecord.Status"/> before being inserted.
        /// </summary>
        /// <param name="record">The record to add</param>
        /// <returns>True if added</returns>
        public bool AddDownloadRecord(DownloadRecord record)
        {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // Runs inside a transaction so the lookup of a pending duplicate and the insert see
            // the same data.
            int dbReturn = this.TransactionWrite(conn => {
                return InternalAddDownloadRecord(record, conn);
            }, commentForTesting: "AddDownloadRecord");

            // Insert returns the number of rows added, so 1 means the record was stored; only then
            // is an event published.
            bool added = dbReturn == 1;

            if (added) {
                _transferEventService.Publish(record.ToEvent<DownloadStatusEvent>());
            }

            return added;
        }

        /// <summary>
        /// Looks for a pending record with the same path; if one exists, the new record copies its
        /// status before insertion, so a second request for a path in progress does not start over
        /// at its own initial status. Finalized rows with that path are ignored. The new row is
        /// always inserted, so one path can have several rows.
        /// </summary>
        protected static int InternalAddDownloadRecord(DownloadRecord record, SQLiteConnection conn)
        {
            int result = 0;

            int sameRecord = conn
                .Table<DownloadRecord>()
                .Where(x => x.Path == record.Path && x.Status < FinalizedTransferStatusStartValue)
                .Count();

            if (sameRecord >= 1) {
                DownloadRecord resultRecord =
                    conn
                        .Table<DownloadRecord>()
                        .Where(x => x.Path == record.Path && x.Status < FinalizedTransferStatusStartValue)
                        .First();

                record.Status = resultRecord.Status;
            }

            result = conn.Insert(record);

            return result;
        }

        public bool SetProcessing(DownloadRecord record, DateTimeOffset statusChanged)
        {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // Milliseconds since the record was added, reported as latency for the Processing
            // status.
            var timeToAddToProgress = Convert.ToInt64((DateTimeOffset.Now - record.Added).TotalMilliseconds);
            App.AddHealthMetricWithDimensions(HealthMetrics.DownloadStatus.Latency, timeToAddToProgress,
                new Dictionary<Enum, object> {{TransferStatus.Processing, TransferStatus.Processing.ToString()}});

            // Only a pending row with the same path and node id is moved, so a finalized record
            // stays finished.
            var updateQuery = "update downloads set status = ?, status_changed = ? where path = ? and node_id = ? and status < ?";
            var updateParams = new List<object?> { TransferStatus.Processing, statusChanged, record.Path, record.NodeId, FinalizedTransferStatusStartValue };

            List<DownloadRecord>? results = this.TransactionWrite(conn => {
                bool updated = conn.Execute(updateQuery, updateParams.ToArray()) >= 1;
                // The caller's record object is changed only when the row really changed.
                if (updated) {
                    record.Status = TransferStatus.Processing;
                    record.StatusChanged = statusChanged;
                }

                // Reads back every pending row with that path, not only this node, so events go
                // out for all of them; an empty list means nothing was updated and false is
                // returned.
                return updated
                    ? conn.Query<DownloadRecord>("select * from downloads where path = ? and status < ?", record.Path, FinalizedTransferStatusStartValue)
                    : new List<DownloadRecord>(0);
            }, commentForTesting: "SetProcessing");

            foreach (DownloadRecord downloadRecord in results) {
                _transferEventService.Publish(downloadRecord.ToEvent<DownloadStatusEvent>());
            }

            return results.Count > 0;
        }

        public bool UpdateStatus(DownloadRecord record, TransferStatus status, DateTimeOffset statusChanged,
            TransferError errorCode)
        {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // Processing and Waiting have their own methods, SetProcessing and ResetToWaiting.
            Require.AreNotEqual(status, TransferStatus.Processing, nameof(status),
                "Not allowed to update status to Processing, use SetProcessing() method.");

            Require.AreNotEqual(status, TransferStatus.Waiting, nameof(status), "Not allowed to update status to Waiting.");


            var timeToAddToProgress = Convert.ToInt64((DateTimeOffset.Now - record.Added).TotalMilliseconds);

            // Uses the retry count held by the caller's record. Example: with
            // ManualDownloadMaxRetries 3 and record.Retries 3, a Retrying or Errored update
            // becomes Errored and one max-retries metric is logged; Completed and Ignored are
            // never changed.
            if (status != TransferStatus.Completed && status != TransferStatus.Ignored &&
                record.Retries >= _appSettings.ManualDownloadMaxRetries) {
                status = TransferStatus.Errored;
                App.AddHealthMetricWithPivot(HealthMetrics.Fatal.ManualDownloadMaxRetriesExceeded, errorCode, 1, null, LogEventLevel.Information);
            }

            var updateQuery = "update downloads set status = ?, status_changed = ?, error_code = ? where path = ? and node_id = ? and status < ?";
            var updateParams = new List<object?> { status, statusChanged, errorCode, record.Path, record.NodeId, FinalizedTransferStatusStartValue };

            // Only non-network retries count toward the retry limit. The query is chosen after the
            // cap above, so a status forced to Errored never increments retries. Both queries take
            // the same parameter list.
            if (status == TransferStatus.Retrying && errorCode != TransferError.NetworkError) {
                updateQuery = "update downloads set status = ?, status_changed = ?, error_code = ?, retries = retries + 1 where path = ? and node_id = ? and status < ?";
            }

            // Error latency is reported only when there is an error code, keyed by that code.
            if (errorCode != TransferError.None) {
                App.AddHealthMetricWithDimensions(HealthMetrics.DownloadError.Latency, timeToAddToProgress,
                    new Dictionary<Enum, object> {{errorCode, errorCode.ToString()}});
            }

            if (status != TransferStatus.None) {
                App.AddHealthMetricWithDimensions(HealthMetrics.DownloadStatus.Latency, timeToAddToProgress,
                    new Dictionary<Enum, object> {{status, status.ToString()}});
            }

            List<DownloadRecord>? results = this.TransactionWrite(conn => {
                bool updated = conn.Execute(updateQuery, updateParams.ToArray()) >= 1;
                if (updated) {
                    record.Status = status;
                    record.StatusChanged = statusChanged;
                    record.ErrorCode = errorCode;
                }

                // Reads back all rows with this path that now have the new status, so other nodes
                // with the same path and status also get events.
                return updated
                    ? conn.Query<DownloadRecord>("select * from downloads where path = ? and status = ?", record.Path, status)
                    : new List<DownloadRecord>(0);
            }, commentForTesting:"UpdateStatus");

            foreach (DownloadRecord downloadRecord in results) {
                _transferEventService.Publish(downloadRecord.ToEvent<DownloadStatusEvent>());
            }

            return results.Count > 0;
        }

        /// <summary>
        /// Puts a pending record back to Waiting with an error code; like the other single-record
        /// updates it leaves finalized rows alone.
        /// </summary>
        public bool ResetToWaiting(DownloadRecord record, DateTimeOffset statusChanged, TransferError errorCode)
        {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            var timeToAddToProgress = Convert.ToInt64((DateTimeOffset.Now - record.Added).TotalMilliseconds);
            App.AddHealthMetricWithDimensions(HealthMetrics.DownloadStatus.Latency, timeToAddToProgress,
                new Dictionary<Enum, object> {{TransferStatus.Waiting, TransferStatus.Waiting.ToString()}});

            var updateQuery = "update downloads set status = ?, status_changed = ?, error_code = ? where path = ? and node_id = ? and status < ?";
            var updateParams = new List<object?> { TransferStatus.Waiting, statusChanged, errorCode, record.Path, record.NodeId, FinalizedTransferStatusStartValue };

            List<DownloadRecord>? results = this.TransactionWrite(conn => {
                bool updated = conn.Execute(updateQuery, updateParams.ToArray()) >= 1;
                if (updated) {
                    record.Status = TransferStatus.Waiting;
                    record.StatusChanged = statusChanged;
                }

                // Unlike SetProcessing, the read-back is limited to this node id.
                return updated
                    ? conn.Query<DownloadRecord>("select * from downloads where path = ? and node_id = ? and status < ?", record.Path, record.NodeId, FinalizedTransferStatusStartValue)
                    : new List<DownloadRecord>(0);
            }, commentForTesting: "ResetToWaiting");

            foreach (DownloadRecord downloadRecord in results) {
                _transferEventService.Publish(downloadRecord.ToEvent<DownloadStatusEvent>());
            }

            return results.Count > 0;
        }

        /// <summary>
        /// Deletes every finalized row and returns the count. The clear event is published even
        /// when nothing was deleted.
        /// </summary>
        public int ClearProcessed()
        {
            int countDeleted = this.Write(conn => {
                return conn.Execute("delete from downloads where status >= ?", FinalizedTransferStatusStartValue);
            }, commentForTesting: "ClearProcessed");

            _eventService.Publish(new DownloadDatabaseClearCompletedEvent(this));

            return countDeleted;
        }

        /// <summary>
        /// Moves every Errored row to Waiting, sets retries and error_code to 0, and returns how
        /// many rows changed. statusChangeDate is the timestamp written to those rows, or null when
        /// none changed.
        /// </summary>
        public int RetryErroredRecords(out DateTimeOffset? statusChangeDate)
        {
            statusChangeDate = null;
            var cmd =
                $"update downloads set status = ?, status_changed = ?, retries = 0, error_code = 0 where status = ?";

            // Captured once so the stored status_changed and the value returned through out are
            // identical.
            DateTimeOffset batchDateClosure = DateTimeOffset.Now;
            int countChanged = this.Write(conn => {
                return conn.Execute(cmd, TransferStatus.Waiting, batchDateClosure, TransferStatus.Errored);
            }, commentForTesting: "RetryErroredRecords");

            if (countChanged != 0) {
                statusChangeDate = batchDateClosure;
            }

            _eventService.Publish(new DownloadDatabaseRetryErroredRecordsEvent(this));

            return countChanged;
        }

        /// <summary>
        /// Marks every pending row as Canceled with the current time and returns the count; the
        /// event is published even when nothing changed.
        /// </summary>
        public int CancelPendingDownload()
        {
            var cmd =
                $"update downloads set status = ?, status_changed = ? where status < ?";
            int countChanged = this.Write(conn => {
                return conn.Execute(cmd, TransferStatus.Canceled, DateTimeOffset.Now, FinalizedTransferStatusStartValue);
            }, commentForTesting: "CancelPendingDownload");

            _eventService.Publish(new DownloadDatabaseCancelPendingEvent(this));
            
            return countChanged;
        }

        /// <summary>
        /// Only Processing and Retrying rows go back to Waiting; other pending statuses such as
        /// ReusingExisting keep theirs.
        /// </summary>
        public int ResetNonFinalizedToWaiting()
        {
            var cmd = $"update downloads set status = ?, status_changed = ? where status = ? or status = ?";
            int countReset = this.Write(conn => {
                return conn.Execute(cmd, TransferStatus.Waiting, DateTimeOffset.Now, TransferStatus.Processing,
                    TransferStatus.Retrying);
            }, commentForTesting: "ResetNonFinalizedToWaiting");

            _eventService.Publish(new DownloadDatabaseResetProcessingEvent(this));

            return countReset;
        }

        /// <summary>
        /// Stores the record's IsExpanded flag on the row with the same path and node id; returns
        /// rows changed, so 0 means no match.
        /// </summary>
        public int UpdateFolderExpandedStatus(DownloadRecord record)
        {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            const string query = "UPDATE downloads SET is_expanded = ? WHERE path = ? AND node_id = ?";
            var queryArgs = new List<object?> { record.IsExpanded, record.Path, record.NodeId };
            int countChanged = this.Write(conn => {
                return conn.Execute(query, queryArgs.ToArray());
            }, commentForTesting: "UpdateFolderExpandedStatus");

            return countChanged;
        }

        /// <summary>
        /// Applies the folder's IsExpanded value to both is_visible and is_expanded of every
        /// descendant. The folder's own row is not changed, since its parent_path is its parent's
        /// path.
        /// </summary>
        public int ChangeChildrenItemsVisibility(DownloadRecord record)
        {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            // Matches the direct children of the folder and every item below it,
            // comparing the parent path against the full folder path.
            const string query = $@"UPDATE downloads SET is_visible = ?, is_expanded = ?
                          WHERE parent_path = ?
                          OR SUBSTR(parent_path, 0, LENGTH(?) +1) = ?";
            // The trailing separator keeps sibling folders that share a name prefix out of the
            // match. Example: for "C:\Docs" the prefix is "C:\Docs\", which matches parent path
            // "C:\Docs\Sub" but not "C:\Docs2"; direct children with parent path "C:\Docs" are
            // caught by the first clause.
            var childPrefix = record.Path + Path.DirectorySeparatorChar;
            // Order follows the placeholders: two flag values, the exact parent path, then the
            // prefix twice for LENGTH and for the comparison. In SQLite a substr start of 0 with
            // length LENGTH(prefix)+1 returns the first LENGTH(prefix) characters.
            var queryArgs = new List<object?> { record.IsExpanded, record.IsExpanded, record.Path, childPrefix, childPrefix };
            int countChanged = this.Write(conn => {
                return conn.Execute(query, queryArgs.ToArray());
            }, commentForTesting: "ChangeChildrenItemsVisibility");

            return countChanged;
        }

        /// <summary>
        /// Makes every row visible and expanded, undoing all collapsed folders at once.
        /// </summary>
        public int ResetDownloadView()
        {
            var cmd = $"UPDATE downloads SET is_visible = 1, is_expanded = 1";
            int countChanged = this.Write(conn => {
                return conn.Execute(cmd);
            }, commentForTesting: "ResetDownloadView");

            return countChanged;
        }

        /// <summary>
        /// Returns one page of visible rows for the download view. A count of 0 returns an empty
        /// list without querying; null count and offset leave paging off.
        /// </summary>
        public IReadOnlyCollection<DownloadRecord> GetAll(TransferStatus? filter = null, int? count = null, int? offset = null, bool? excludeFolders = false)
        {
            if (count.HasValue && count == 0) {
                return new List<DownloadRecord>();
            }
            
            return this.Read(conn => {
                var selectStatement = "SELECT * from downloads WHERE is_visible = 1";

                // Drops folder and visual collection rows so only other node kinds are listed.
                if (excludeFolders is true) {
                    selectStatement += " AND node_kind NOT IN ('FOLDER','VISUAL_COLLECTION')";
                }

                if (filter.HasValue) {
                    // Each flag set in the filter becomes one integer status value in the IN list.
                    var filters = filter.Value.GetFlags();
                    selectStatement += $" AND status in ({string.Join(",", filters.Select(x => (int)x))})";
                }

                // Folder and collection rows sort by their own path and other rows by parent_path,
                // so a folder's files follow the folder itself. Ties go folder first, then
                // collection, then other kinds, then by status rank: Processing, Errored, Ignored,
                // Waiting, any other status, Completed, Canceled.
                selectStatement += $" ORDER BY CASE node_kind WHEN 'FOLDER' THEN path\n                                                     WHEN 'VISUAL_COLLECTION' THEN path\n                                                     ELSE  parent_path END,\n                                      CASE node_kind WHEN 'FOLDER' THEN 1\n                                                     WHEN 'VISUAL_COLLECTION' THEN 2\n                                                     ELSE  3 END,\n\t\t\t\t\t\t\t\t      CASE status WHEN {(int)TransferStatus.Processing} THEN 1\n                                                  WHEN {(int)TransferStatus.Errored} THEN 2\n                                                  WHEN {(int)TransferStatus.Ignored} THEN 3\n                                                  WHEN {(int)TransferStatus.Waiting} THEN 4\n                                                  WHEN {(int)TransferStatus.Completed} THEN 6\n                                                  WHEN {(int)TransferStatus.Canceled} THEN 7\n                                                  ELSE 5 END";

                if (count.HasValue) {
                    selectStatement += $" LIMIT {count.Value}";
                }

                if (offset.HasValue) {
                    selectStatement += $" OFFSET {offset.Value}";
                }

                return conn.Query<DownloadRecord>(selectStatement);
            }, commentForTesting: "GetAll");
        }

        /// <summary>
        /// Applies the same visibility, folder and status filters as GetAll without paging, so the
        /// result can be used as the total for paging.
        /// </summary>
        public int CountAll(TransferStatus? filter = null, bool? excludeFolders = false)
        {
            return this.Read(conn => {
                var query = conn.Table<DownloadRecord>();
                query = query.Where(dr => dr.IsVisible == true);

                if (excludeFolders is true) {
                    query = query.Where(dr => dr.NodeKind != "FOLDER" && dr.NodeKind != "VISUAL_COLLECTION");
                }

                if (filter.HasValue) {
                    var filters = filter.Value.GetFlags();
                    query = query.Where(dr => filters.Contains(dr.Status));
                }

                return query.Count();
            }, commentForTesting: "CountAll");
        }

        /// <summary>
        /// With the default cut-off every pending row is counted.
        /// </summary>
        public int GetRemainingFilesAndFoldersCount(DateTimeOffset cutOffDate = default)
        {
            return Read(
                conn => GetRemainingFilesAndFoldersCount(conn, cutOffDate),
                commentForTesting: "GetRemainingFilesAndFoldersCount");
        }

        /// <summary>
        /// Counts pending rows of every node kind whose status_changed is at or after the cut-off.
        /// </summary>
        private int GetRemainingFilesAndFoldersCount(SQLiteConnection conn, DateTimeOffset cutOffDate = default)
        {
            // Include transfers that finalize after the cutoff date,
            // even if they originated before the cutoff date.
            return conn
                .Table<DownloadRecord>()
                .Where(x => x.Status < FinalizedTransferStatusStartValue
                            && x.StatusChanged >= cutOffDate)
                .Count();
        }

        public TransferRemainingStats GetTransferRemainingStats(DateTimeOffset cutOffDate = default)
        {
            return Read(
                conn => GetTransferRemainingStats(conn, cutOffDate),
                commentForTesting: "GetTransferRemainingStats")!;
        }

        /// <summary>
        /// Returns count and total size of pending FILE and FOLDER rows whose status changed at or
        /// after the cut-off. count() and total() always give one row, with 0 when nothing matches,
        /// so Single does not throw on an empty table.
        /// </summary>
        private TransferRemainingStats GetTransferRemainingStats(SQLiteConnection conn, DateTimeOffset cutOffDate = default)
        {
            /* Transfers that finalize after the cutoff date
             * are included, even if they originated before
             * said date. */

            // language=sql
            var query =
                "select count() as 'TransferRemainingCount', total(size) as 'TransferRemainingBytes' " +
                "from downloads " +
                "where status < ? and " +
                "node_kind in (?, ?) " +
                "and status_changed >= ?";

            return conn
                .Query<TransferRemainingStats>(query, FinalizedTransferStatusStartValue, "FILE", "FOLDER", cutOffDate)
                .Single();
        }

        /// <summary>
        /// With a cut-off, only rows whose status changed at or after it are summed; null sums the
        /// whole table.
        /// </summary>
        public TransferStatsValue GetGlobalStats(DateTimeOffset? cutOffDate = default)
        {
            return Read(conn => {
                var globalStatsQuery = GlobalStatsQuery;
                if (cutOffDate.HasValue) {
                    // The cut-off is compared as UTC ticks, written straight into the SQL text.
                    globalStatsQuery += $" and d.status_changed >= {cutOffDate.Value.UtcTicks}";
                }
                return conn
                    .Query<TransferStatsValue>(globalStatsQuery)
                    .Single();
            }, commentForTesting: "GetGlobalStats");
        }

        /// <summary>
        /// Empties both tables in two separate writes, download rows first.
        /// </summary>
        public void DeleteAll()
        {
            Write(conn => {
                return conn.DeleteAll<DownloadRecord>();
            }, commentForTesting: "DeleteAll");

            Write(conn => {
                return conn.DeleteAll<SettingRecord>();
            }, commentForTesting: "DeleteAll");
        }

        /// <summary>
        /// Updates an existing record with a new path.
        /// If the update happens successfully, the path and parent path of the provided <paramref name="record"/> will be updated
        /// and the method returns true, otherwise false is returned.
        /// </summary>
        /// <param name="record">The record to update</param>
        /// <param name="newPath">The new path</param>
        /// <returns>True if the record path was updated, false otherwise</returns>
        public bool UpdatePath(DownloadRecord record, string newPath)
        {
            if (record == null) {
                throw new ArgumentNullException(nameof(record));
            }

            if (newPath == null) {
                throw new ArgumentNullException(nameof(newPath));
            }
            // The row is matched by node id and its current path, so a record whose path was
            // already changed elsewhere is not matched.
            string updateQuery = "update downloads set path = ?, parent_path = ? where node_id = ? and path = ?";
            // Example: new path "C:\A\b.txt" gives parent path "C:\A"; a root path gives null.
            string? newParentPath = Path.GetDirectoryName(newPath);
            bool updated = this.Write(conn => {
                // Success needs exactly one changed row; zero or more than one returns false.
                return conn.Execute(updateQuery, newPath, newParentPath, record.NodeId, record.Path) == 1;
            }, commentForTesting: "UpdatePath");

            // The in-memory record changes only after the row was updated, so it keeps matching
            // the stored row.
            if (updated) {
                record.Path = newPath;
                record.ParentPath = newParentPath;
            }

            return updated;
        }
    }
}
