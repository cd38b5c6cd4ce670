/*
 * Keeps the local SQLite sync database that pairs cloud nodes with local paths. It holds a files
 * table of sync records, a nodes and node_parents copy of the last-synced cloud tree, an
 * excluded_folders table and a key/value settings table. Reads and writes go through
 * BaseDatabase's Read, Write and TransactionWrite. Listeners usually hear about a committed change
 * through three Rx subjects and the transfer and event services. Cold boot and change detection
 * attach the cloud drive database under an alias, so a single SQL statement can join both. Record
 * statuses move through SetProcessing, UpdateStatus and SetWaiting, and folder statuses are rolled
 * up separately from their children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Text;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Serilog.Events;
using SQLite;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using NodeKind = Amazon.CloudDrive.Services.CloudDrive.Model.NodeKind;
using NodeStatus = Amazon.CloudDrive.Services.CloudDrive.Model.NodeStatus;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Sync-database implementation. Settings properties, migrations, excluded-folder bookkeeping,
    /// file-record status transitions and node-tree storage all share one SQLite connection managed
    /// by BaseDatabase.
    /// </summary>
    public class FilesSyncDatabase :
        BaseDatabase,
        IFilesSyncDatabase
    {
        /// <summary>
        /// Base file name handed to the customer info, which turns it into the per-customer file
        /// name used when no explicit path is given.
        /// </summary>
        public const string DatabaseName = "sync.db";

        /// <summary>
        /// Supplies SyncPath, which is used to build absolute local paths, and the
        /// ExcludeNewCloudFolders switch that gates automatic root-folder exclusion.
        /// </summary>
        private readonly ICustomerSettings _customerSettings;

        private readonly IAppSettings _appSettings;

        /// <summary>
        /// Receives a SyncStatusEvent for every record whose status or path changed in the
        /// database.
        /// </summary>
        private readonly ITransferEventService _transferEventService;
        /// <summary>
        /// Receives coarse events for cold boot completion, bulk folder status updates and root
        /// folder status updates.
        /// </summary>
        private readonly IEventService _eventService;

        /// <summary>
        /// Sync metadata store. After a record with a local path is saved or moved, it must accept
        /// the record, or the call throws.
        /// </summary>
        private readonly IFilesSyncMetadata _syncMetadata;

        /// <summary>
        /// Backoff used when UpdateStatus sets a record to Waiting.
        /// </summary>
        private readonly ExponentialBackoffStrategy _errorBackoffStrategy;

        /// <summary>
        /// Backoff used when UpdateStatus sets a record to Completing for any retry reason other
        /// than PendingNodeCompleting.
        /// </summary>
        private readonly ExponentialBackoffStrategy _waitForResumeCompletionBackoffStrategy;

        /// <summary>
        /// Backoff used when UpdateStatus sets a record to Completing with
        /// RetryReason.PendingNodeCompleting.
        /// </summary>
        private readonly ExponentialBackoffStrategy _pendingNodeNeedsCompletionBackoffStrategy;

        /// <summary>
        /// Fired after the excluded_folders table changes through this class. It carries no
        /// payload, so subscribers must re-read the table.
        /// </summary>
        readonly Subject<Unit> _excludedFolderChangedSubject =
            new Subject<Unit>();

        /// <summary>
        /// Fired with a path, a status and a directory flag when a record's reported status may
        /// have changed. Blank paths are filtered out before it fires.
        /// </summary>
        readonly Subject<StatusChanged> _statusChangedSubject =
            new Subject<StatusChanged>();

        /// <summary>
        /// Fired with a folder path whose children were added, moved or removed, so views of that
        /// folder can refresh.
        /// </summary>
        readonly Subject<string> _parentPathChangedSubject =
            new Subject<string>();

        /// <summary>
        /// All service arguments are mandatory and are checked eagerly. databasePath is optional:
        /// blank means the default per-customer file, and the InMemoryDatabase value skips
        /// directory creation.
        /// </summary>
        public FilesSyncDatabase(
            ICustomerInfo customerInfo,
            [NotNull] ICustomerSettings customerSettings,
            IAppInfo appInfo,
            IAppSettings appSettings,
            IFilesSyncMetadata syncMetadata,
            ITransferEventService transferEventService,
            [JetBrains.Annotations.NotNull] IEventService eventService,
            string databasePath = null)
        {
            if (customerInfo == null)
            {
                throw new ArgumentNullException(nameof(customerInfo));
            }
            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }
            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }
            if (syncMetadata == null)
            {
                throw new ArgumentNullException(nameof(syncMetadata));
            }
            if (transferEventService == null)
            {
                throw new ArgumentNullException(nameof(transferEventService));
            }
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            // Only the services used after construction are kept. customerInfo and appInfo are
            // needed just to resolve the path and to open the database.
            _customerSettings = customerSettings;
            _appSettings = appSettings;
            _transferEventService = transferEventService;
            _eventService = eventService;
            _syncMetadata = syncMetadata;

            // Limits are passed as delegates rather than values, so the strategy reads them from
            // the current app settings instead of copies taken here.
            _errorBackoffStrategy =
                new ExponentialBackoffStrategy(
                    () => _appSettings.SyncEngineOperationMinRetriesBeforeBackOff,
                    () => TimeSpan.FromSeconds(_appSettings.SyncEngineOperationMinBackOffInSeconds),
                    () => TimeSpan.FromSeconds(_appSettings.SyncEngineOperationMaxBackOffInSeconds));

            _waitForResumeCompletionBackoffStrategy =
                new ExponentialBackoffStrategy(
                    () => _appSettings.ResumableCompletionMinRetriesBeforeBackOff,
                    () => TimeSpan.FromSeconds(_appSettings.ResumableCompletionSyncMinBackOffInSeconds),
                    () => TimeSpan.FromSeconds(_appSettings.ResumableCompletionSyncMaxBackOffInSeconds));

            _pendingNodeNeedsCompletionBackoffStrategy =
                new ExponentialBackoffStrategy(
                    () => _appSettings.PendingNodeNeedsCompletionMinRetriesBeforeBackoff,
                    () => TimeSpan.FromSeconds(_appSettings.PendingNodeNeedsCompletionMinBackoffInSeconds),
                    () => TimeSpan.FromSeconds(_appSettings.PendingNodeNeedsCompletionMaxBackoffInSeconds));

            // Path to our database file.
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                // Default location: the app's database storage folder plus a file name derived per
                // customer from DatabaseName.
                databasePath =
                    System.IO.Path.Combine(
                        appInfo.DatabaseStoragePath,
                        customerInfo.GetCustomerDatabaseFileName(DatabaseName));
            }

            // Create the database path if it doesn't exist
            if (databasePath != InMemoryDatabase)
            {
                // Ensures the parent folder exists, so opening with the Create flag can make the
                // file on first run.
                System.IO.Directory.GetParent(databasePath).Create();
            }

            // Opens read-write and creates the file when it is absent. Schema creation and
            // upgrades then run through MigrateDatabase.
            Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        /// <summary>
        /// Stored as a DateTimeOffset setting, where default(DateTimeOffset) stands for "never".
        /// Assigning null writes that default, and reading the default gives back null.
        /// </summary>
        public DateTimeOffset? LastRemainingFilesReported
        {
            get
            {
                var value = GetSetting(default(DateTimeOffset), "LastRemainingFilesReported");
                return (value == default(DateTimeOffset)) ? null : value;
            }
            set
            {
                SaveSetting(value ?? default(DateTimeOffset), "LastRemainingFilesReported");
            }
        }

        /// <summary>
        /// Version that a fresh database jumps straight to. It must be raised together with a new
        /// case in MigrateDatabase.
        /// </summary>
        protected override int LatestDatabaseVersion => 17;

        /// <summary>
        /// Each case upgrades from one schema version. The lambda's return value is the version the
        /// schema is left at, so cases chain 1→2→…→16→17. Case 0 creates every table from the
        /// current mappings and returns LatestDatabaseVersion, skipping all incremental steps for a
        /// new database.
        /// </summary>
        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
            switch (fromVersion)
            {
                case 0:
                    migrate(conn =>
                    {
                        conn.CreateTable<FilesSyncRecord>();
                        conn.CreateTable<Node>();
                        conn.CreateTable<NodeParentRecord>();
                        conn.CreateTable<SettingRecord>();
                        conn.CreateTable<ExcludedFolderRecord>();

                        return LatestDatabaseVersion;
                    });
                    break;
                case 1:
                    migrate(conn =>
                    {
                        // Index on files.target_type, the column that folder roll-up queries and
                        // GetAll's target-type filter compare against.
                        conn.Execute(@"create index IX_target_type on files(target_type)");

                        return 2;
                    });
                    break;
                case 2:
                    migrate(conn =>
                    {
                        // The new changed column is seeded from added, so existing rows get a
                        // meaningful value instead of NULL.
                        conn.Execute($@"alter table {conn.GetMapping<FilesSyncRecord>().TableName} add column changed bigint");
                        conn.Execute($@"update {conn.GetMapping<FilesSyncRecord>().TableName} set changed = added");

                        // Remaps stored transfer_type integers 1 to 4 onto the current
                        // SyncTransferType values, one statement per value.
                        conn.Execute($@"update {conn.GetMapping<FilesSyncRecord>().TableName} set transfer_type = {(int) SyncTransferType.Upload} where transfer_type = 1");
                        conn.Execute($@"update {conn.GetMapping<FilesSyncRecord>().TableName} set transfer_type = {(int) SyncTransferType.Download} where transfer_type = 2");
                        conn.Execute($@"update {conn.GetMapping<FilesSyncRecord>().TableName} set transfer_type = {(int) SyncTransferType.DownloadThenUpload} where transfer_type = 3");
                        conn.Execute($@"update {conn.GetMapping<FilesSyncRecord>().TableName} set transfer_type = {(int) SyncTransferType.NonBlocking} where transfer_type = 4");
                        
                        conn.Execute($@"alter table {conn.GetMapping<Node>().TableName} add column purge_reason varchar");

                        return 3;
                    });
                    break;
                case 3:
                    migrate(conn =>
                    {
                        // next_retry is later written by UpdateStatus and compared by
                        // BuildWhereClause when retriableBefore is given.
                        conn.Execute($@"alter table {conn.GetMapping<FilesSyncRecord>().TableName} add column next_retry bigint");

                        return 4;
                    });
                    break;
                case 4:
                    migrate(conn =>
                    {
                        // Adds separate local path columns next to the cloud path ones, and then
                        // seeds them from the cloud columns further down.
                        conn.Execute($@"alter table {conn.GetMapping<FilesSyncRecord>().TableName} add column local_path varchar");
                        conn.Execute($@"alter table {conn.GetMapping<FilesSyncRecord>().TableName} add column local_parent_path varchar");
                        conn.Execute($@"alter table {conn.GetMapping<FilesSyncRecord>().TableName} add column display_path varchar");
                        conn.Execute($@"alter table {conn.GetMapping<Node>().TableName} add column protectedFolder integer");
                        conn.Execute($@"alter table {conn.GetMapping<ExcludedFolderRecord>().TableName} add column reason integer");

                        // Drops path-based indexes by name before the duplicate cleanup in version
                        // 5 recreates unique ones on local_path.
                        conn.Execute($@"drop index if exists excluded_folders_path");
                        conn.Execute($@"drop index if exists path");

                        // Set local properties to old cloud properties
                        conn.Execute($@"update {conn.GetMapping<FilesSyncRecord>().TableName} set local_path = path, local_parent_path = parent_path");
                        // New flag columns get 0 rather than NULL for existing rows.
                        conn.Execute($@"update {conn.GetMapping<Node>().TableName} set protectedFolder = 0");
                        conn.Execute($@"update {conn.GetMapping<ExcludedFolderRecord>().TableName} set reason = 0");

                        return 5;
                    });
                    break;
                case 5:
                    migrate(conn =>
                    {
                        // Drop any duplicate file records in sync db
                        conn.Execute($@"delete from files where node_id is null and local_path in (select local_path from files where local_path is not null group by local_path having count(*) > 1)");

                        // The root row's local path is fed into the cleanup script in place of the
                        // ::SYNC_ROOT_PATH:: marker.
                        var syncRootPath = conn.ExecuteScalar<string>($@"select local_path from files where root = 1");

                        // The script is split on ';' and run one statement at a time, so it must
                        // not contain semicolons inside string literals.
                        var migrationSql = Assets.cleanup_filerecord_dupes;
                        var sqlStatements = migrationSql.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                        // Escaped before textual substitution, because the path is pasted into SQL
                        // literals rather than bound as a parameter.
                        syncRootPath = BaseDatabase.EscapeString(syncRootPath);

                        foreach (var statement in sqlStatements)
                        {
                            conn.Execute(statement.Replace("::SYNC_ROOT_PATH::", syncRootPath));
                        }

                        conn.Execute($"drop index if exists files_node_id");
                        conn.Execute($"drop index if exists IX_node_id");
                        // After cleanup, node_id and local_path become unique.
                        // UpdateOrInsertFileRecord relies on this to raise unique-constraint
                        // violations.
                        conn.Execute($"create unique index if not exists IX_node_id on files(node_id)");
                        conn.Execute($"drop index if exists files_local_path");
                        conn.Execute($"drop index if exists IX_file_path");
                        conn.Execute($"create unique index if not exists IX_file_path on files(local_path)");
                        
                        // Clears retry counters for every row, so records start fresh backoff
                        // after the upgrade.
                        conn.Execute($@"update files set retries = 0, next_retry = null");

                        // Set all ignored to waiting
                        conn.Execute($@"update files set status = ?, cloud_status = ? where node_id is not null and status = ?", SyncStatus.Waiting, CloudStatus.Synced, SyncStatus.Ignored);
                        // Former Ignored rows become Waiting. Linked rows are marked cloud Synced,
                        // and unlinked rows are marked Unsynced so they get uploaded.
                        conn.Execute($@"update files set status = ?, cloud_status = ? where node_id is null and status = ?", SyncStatus.Waiting, CloudStatus.Unsynced, SyncStatus.Ignored);
                        
                        return 6;
                    });
                    break;
                case 6:
                    migrate(conn =>
                    {
                        // Clears every stored crc value.
                        conn.Execute($@"update files set crc = null");
                        
                        conn.Execute($@"drop index if exists files_path");

                        // Set retries to 0 on Errored records, reset status to waiting, but leave error message for informational purposes during troubleshooting.
                        conn.Execute($@"update files set status = ?, status_changed = ?, error_code = null, retries = 0, next_retry = null where status = ?", SyncStatus.Waiting, DateTimeOffset.Now, SyncStatus.Errored);

                        // uuid gets a unique index. InternalSaveFile fills it on save with a value
                        // not already present.
                        conn.Execute($"alter table {conn.GetMapping<FilesSyncRecord>().TableName} add column uuid varchar");
                        conn.Execute($"create unique index if not exists IX_uuid on files(uuid)");
                        return 7;
                    });
                    break;
                case 7:
                    migrate(conn =>
                    {
                        // Composite index on nodes(id, name, status).
                        conn.Execute($@"create index if not exists ix_node_by_name_and_parent on nodes(id, name, status)");

                        return 8;
                    });
                    break;
                case 8:
                    migrate(conn =>
                    {
                        // completion_started and retry_reason support the Completing backoff paths
                        // in UpdateStatus.
                        conn.Execute($@"alter table {conn.GetMapping<FilesSyncRecord>().TableName} add column completion_started bigint");
                        conn.Execute($@"alter table {conn.GetMapping<FilesSyncRecord>().TableName} add column retry_reason integer");

                        return 9;
                    });
                    break;
                case 9:
                    migrate(conn =>
                    {
                        // There was a bug in the auto-sync generator that caused it to create records with local path containing a ":" in it
                        // Such a local path would cause all retries to fail for user as CloudDrive doesn't allow ":" in the file name.
                        // It would also cause an upload to be inititated on the file
                        conn.Execute($@"delete from {conn.GetMapping<FilesSyncRecord>().TableName} where id in
                            (select fi.id
                            from {conn.GetMapping<FilesSyncRecord>().TableName} f
                                inner join files fi on fi.local_path = REPLACE(f.local_path, ':', '_')
                            where f.local_path like '%:%')
                            ");

                        return 10;
                    });
                    break;
                case 10:
                    migrate(conn =>
                    {
                        // local_id_created is stamped with the migration time for rows that
                        // already had a local_id, so later age checks have a value to use.
                        conn.Execute($@"alter table files add column local_id_created bigint");
                        conn.Execute($@"update files set local_id_created = ? where local_id is not null", DateTimeOffset.Now);

                        return 11;
                    });
                    break;
                case 11:
                    migrate(conn =>
                    {
                        // Some paths were using / instead of the proper directory serparator \ and when concatenated with the base node path, caused duplicate //'s in the path
                        var dirSep = PathEx.DirectorySeparatorString;
                        // The appended separator plus the double-to-single replace gives every
                        // excluded path exactly one trailing separator. For example, C:\Sync\A
                        // becomes C:\Sync\A\, and C:\Sync\A\ becomes C:\Sync\A\\, then C:\Sync\A\.
                        // This matches NormalizePathWithTrailingSlash lookups.
                        var dupeDirSep = dirSep + dirSep;
                        conn.Execute($@"update excluded_folders set path = replace(path || ?, ?, ?)", dirSep, dupeDirSep, dirSep);
                        return 12;
                    });
                    break;
                case 12:
                    migrate(conn =>
                    {
                        // retry_timer_start is set and cleared by UpdateStatus, depending on the
                        // retry reason.
                        conn.Execute($"alter table files add column retry_timer_start bigint");
                        return 13;
                    });
                    break;
                case 13:
                    migrate(conn =>
                    {
                        // Seeds ExcludedFoldersLastModified with the current UTC time. The
                        // root-folder exclusion queries then only consider cloud folders created
                        // after the upgrade, not every existing one.
                        conn.Execute($"insert into settings values (" + $"'{nameof(ExcludedFoldersLastModified)}', " + $"'{typeof(DateTimeOffset).FullName}', " + $"'{DateTimeOffset.UtcNow.ToString()}')");

                        return 14;
                    });
                    break;
                case 14:
                    migrate(conn =>
                    {
                        // Rows with neither a node nor a local path cannot be matched to anything,
                        // so they are removed.
                        conn.Execute($@"delete from files where node_id is null AND local_path is null");

                        return 15;
                    });
                    break;
                case 15:
                    migrate(conn =>
                    {
                        // New nodes columns for asset type data, stored as text.
                        conn.Execute($@"alter table {conn.GetMapping<Node>().TableName} add column childAssetTypeInfo varchar");
                        conn.Execute($@"alter table {conn.GetMapping<Node>().TableName} add column assetType varchar");

                        return 16;
                    });
                    break;
                case 16:
                    migrate(conn =>
                    {
                        // hidden flag for nodes.
                        conn.Execute($@"alter table {conn.GetMapping<Node>().TableName} add column hidden integer");
                        
                        return 17;
                    });
                    break;
            }
        }

        /// <summary>
        /// After migration, every mapped table is checked against its model class, so a missed
        /// column in a migration step surfaces here rather than on first use.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            EnsureColumnsMatch<ExcludedFolderRecord>(conn);
            EnsureColumnsMatch<FilesSyncRecord>(conn);
            EnsureColumnsMatch<Node>(conn);
            EnsureColumnsMatch<NodeParentRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }

        /// <summary>
        /// Stored as TimeSpan text. Assigning null stores Nullable.ToString(), which is an empty
        /// string, so the getter returns null again. Unparsable text also reads as null.
        /// </summary>
        [CanBeNull]
        public TimeSpan? FoldersColdBootTime
        {
            get
            {
                var result = GetSetting<string>(string.Empty, "FoldersColdBootTime");
                if (string.IsNullOrEmpty(result))
                {
                    return null;
                }
                if (TimeSpan.TryParse(result, out var span))
                {
                    return span;
                }
                return null;
            }
            set
            {
                SaveSetting(value.ToString(), "FoldersColdBootTime");
            }
        }

        /// <summary>
        /// Elapsed time of the first files-table cold boot. Its presence marks that cold boot as
        /// done: ColdBootFilesTable only sets it once, and ExcludeCloudFoldersInRoot picks its
        /// query by whether it has a value.
        /// </summary>
        [CanBeNull]
        public TimeSpan? SyncColdBootTime
        {
            get
            {
                var result = GetSetting<string>(string.Empty, "SyncColdBootTime");
                if (string.IsNullOrEmpty(result))
                {
                    return null;
                }
                if (TimeSpan.TryParse(result, out var span))
                {
                    return span;
                }
                return null;
            }
            set
            {
                SaveSetting(value.ToString(), "SyncColdBootTime");
            }
        }

        /// <summary>
        /// Cut-off for root-folder auto-exclusion: only cloud folders with createdDate after this
        /// value are excluded. The key matches the settings row seeded by migration 13. As with
        /// LastRemainingFilesReported, the default value stands for null.
        /// </summary>
        [CanBeNull]
        public DateTimeOffset? ExcludedFoldersLastModified
        {
            get
            {
                var value = GetSetting(default(DateTimeOffset), nameof(ExcludedFoldersLastModified));
                return (value == default(DateTimeOffset)) ? null : value;
            }
            set
            {
                SaveSetting(value ?? default(DateTimeOffset), nameof(ExcludedFoldersLastModified));
            }
        }

        private void NotifyExcludedFolderChanged()
        {
            _excludedFolderChangedSubject.OnNext(Unit.Default);
        }

        private void NotifyParentPathChanged([CanBeNull]string parentPath)
        {
            _parentPathChangedSubject.OnNext(parentPath);
        }

        /// <summary>
        /// Blank paths are dropped, so records without a local path (for example, download rows not
        /// yet placed) never reach subscribers.
        /// </summary>
        private void NotifyStatusChanged(
            [CanBeNull] string localPath,
            SyncStatus status, 
            bool isDirectory)
        {
            if (!string.IsNullOrWhiteSpace(localPath))
            {
                _statusChangedSubject.OnNext(new StatusChanged(localPath, status, isDirectory));
            }
        }

        /// <summary>
        /// Runs three steps against both databases attached together: exclude new root folders,
        /// drop exclusions for purged or trashed folders, then seed download rows. Exclusion must
        /// come first, because its query skips folders that already have a files row.
        /// </summary>
        public void ColdBootFilesTable(ICloudDriveDatabase cloudDb)
        {
            if (cloudDb == null)
            {
                throw new ArgumentNullException(nameof(cloudDb));
            }

            // Captured before the attach, because this call is what makes SyncColdBootTime
            // non-null. Only the first cold boot's duration is recorded.
            var isSyncColdBoot = !SyncColdBootTime.HasValue;

            var cloudAlias = "clouddb";
            var syncAlias = "syncdb";

            // Attach opens the cloud drive database under clouddb and this one under syncdb, so
            // queries can name tables as clouddb.nodes and syncdb.files. The lambda's return value
            // (here, the elapsed time) is passed back out.
            var coldBootTime =
                Attach(
                    (BaseDatabase)cloudDb,
                    this,
                    cloudAlias,
                    syncAlias,
                    conn =>
                    {
                        var stopWatch = System.Diagnostics.Stopwatch.StartNew();

                        // Uses the reason-less default (None), unlike the incremental path in
                        // GetModifiedNodesAndPopulateNewDownloads, which tags new folders as
                        // NewCloudFolder.
                        InnerExcludeCloudFoldersInRoot(conn, cloudAlias, syncAlias);
                        RemovePurgedExcludedCloudFolders(conn, cloudAlias, syncAlias);
                        PopulateNewDownloadsInSyncFilesTable(conn);

                        stopWatch.Stop();
                        return stopWatch.Elapsed;
                    });

            if (isSyncColdBoot)
            {
                SyncColdBootTime = coldBootTime;
            }

            // Runs Analyze after the bulk changes and before announcing completion.
            Analyze();

            _eventService.Publish(new FileColdBootCompletedEvent());
        }

        /// <summary>
        /// Returns cloud nodes whose version or content_version is past the last synced node's (a
        /// cloud copy not yet updated past a change the app made itself is no cloud change). It
        /// also adds rows for new downloads, and with checkForNewFolders it first updates the
        /// root-level exclusions.
        /// </summary>
        public List<Node> GetModifiedNodesAndPopulateNewDownloads(ICloudDriveDatabase cloudDb, bool checkForNewFolders)
        {
            if (cloudDb == null)
            {
                throw new ArgumentNullException(nameof(cloudDb));
            }

            var cloudAlias = "clouddb";
            var syncAlias = "syncdb";

            // With checkForNewFolders, exclusions are refreshed before the modified-node query and
            // before new downloads are seeded. A new root folder is therefore excluded before a
            // files row could be added for it.
            var modifiedNodes =
                Attach(
                    (BaseDatabase)cloudDb,
                    this,
                    cloudAlias,
                    syncAlias,
                    conn =>
                    {
                        if (checkForNewFolders)
                        {
                            InnerExcludeCloudFoldersInRoot(conn, cloudAlias, syncAlias, ExcludedFolderReason.NewCloudFolder);
                            RemovePurgedExcludedCloudFolders(conn, cloudAlias, syncAlias);
                        }
                        // Joins each linked file row to both copies of its node. A node counts as
                        // modified when either version counter in the cloud copy is greater than
                        // the last-synced copy in syncdb.nodes. Rows without a synced node copy
                        // are left out by the inner join.
                        var query =
                            $@"select cloudNode.*
from {syncAlias}.files f
    inner join {cloudAlias}.nodes cloudNode on f.node_id = cloudNode.id
    inner join {syncAlias}.nodes localNode on cloudNode.id = localNode.id
where
    cloudNode.version > localNode.version
    or cloudNode.content_version > localNode.content_version;";

                        var nodes = conn.Query<Node>(query).ToList();

                        // Seeding runs after the query, so rows added for new downloads are not
                        // part of the returned list.
                        PopulateNewDownloadsInSyncFilesTable(conn);

                        return nodes;
                    });

            Analyze();

            return modifiedNodes;
        }

        /// <summary>
        /// Runs the bundled cold-boot script, then gives the rows it added absolute local paths
        /// under SyncPath, all in one transaction.
        /// </summary>
        private void PopulateNewDownloadsInSyncFilesTable(SQLiteConnection conn)
        {
            Transaction(
                conn,
                c =>
                {
                    // The script carries a marker that is replaced with the platform directory
                    // separator before it is split on ';' and executed statement by statement.
                    var query =
                        Assets.cloud_drive_scanner_cold_boot.Replace("_:/:_", PathEx.DirectorySeparatorString);

                    var sqlStatements = query.Split(new[]
                    {
                        ';'
                    }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var statement in sqlStatements)
                    {
                        conn.Execute(statement);
                    }

                    // The prefix applies only to the rows the script just added (cloud_status None
                    // and no local path yet), so local rows and rows already processed are never
                    // prefixed; their local path is the prefixed parent path and the name.
                    var normalizedSyncPath = PathEx.NormalizePathWithoutTrailingSlash(_customerSettings.SyncPath);
                    // SyncPath is prepended to the parent path with no separator added, so the
                    // script's parent paths must begin with one. For example, SyncPath C:\Sync,
                    // parent \Photos and name a.jpg give parent C:\Sync\Photos and path
                    // C:\Sync\Photos\a.jpg. These rows also move from cloud_status None to
                    // ColdBoot.
                    conn.Execute(
                        "update files set cloud_status = ?, local_parent_path = ? || local_parent_path, local_path = ? || local_parent_path || ? || local_name where cloud_status = ? and local_path is null",
                        CloudStatus.ColdBoot,
                        normalizedSyncPath,
                        normalizedSyncPath,
                        PathEx.DirectorySeparatorString,
                        CloudStatus.None);

                    return true;
                });
        }

        /// <summary>
        /// Runs func on the given connection inside one transaction (a savepoint when one is already open).
        /// </summary>
        private static T Transaction<T>(SQLiteConnection conn, Func<SQLiteConnection, T> func)
        {
            // RunInTransaction takes an Action, so the function's result is captured in this local
            // and returned afterwards.
            T result = default;
            conn.RunInTransaction(() => result = func(conn));
            return result;
        }

        /// <summary>
        /// Does nothing unless the customer enabled ExcludeNewCloudFolders.
        /// </summary>
        public void ExcludeCloudFoldersInRoot(ICloudDriveDatabase cloudDb)
        {
            if (cloudDb == null)
            {
                throw new ArgumentNullException(nameof(cloudDb));
            }

            if (!_customerSettings.ExcludeNewCloudFolders)
            {
                return;
            }

            var cloudAlias = "clouddb";
            var syncAlias = "syncdb";

            Attach(
                (BaseDatabase)cloudDb,
                this,
                cloudAlias,
                syncAlias,
                conn =>
                {
                    // Before the first cold boot, the files table is not yet populated, so the
                    // query variant that ignores files rows is used and no reason is set.
                    // Afterwards, folders that already have a files row are skipped and tagged
                    // NewCloudFolder.
                    if (!SyncColdBootTime.HasValue)
                    {
                        InnerExcludeCloudFoldersInRootBeforeColdBoot(conn, cloudAlias, syncAlias);
                    }
                    else
                    {
                        InnerExcludeCloudFoldersInRoot(conn, cloudAlias, syncAlias, ExcludedFolderReason.NewCloudFolder);
                    }
                    return true;
                });
        }

        /// <summary>
        /// Finds exclusions whose node is missing from the cloud database, or is there with status
        /// Purged or Trash, and removes them.
        /// </summary>
        private void RemovePurgedExcludedCloudFolders(
            SQLiteConnection conn,
            string cloudAlias,
            string syncAlias)
        {
            var removePurgedCloudFoldersQuery =
                $@"select e.*
from {syncAlias}.excluded_folders e
    left outer join {cloudAlias}.nodes n on e.node_id = n.id
where
    n.id is null or
    n.status = ? or
    n.status = ?";

            var folders = conn.Query<ExcludedFolderRecord>(
                removePurgedCloudFoldersQuery,
                NodeStatus.Purged,
                NodeStatus.Trash);

            if (folders.Count > 0)
            {
                // Goes through DeleteRecord, so file rows under each removed path are deleted as
                // well, and listeners are notified.
                DeleteRecord(folders);
            }
        }

        /// <summary>
        /// Same selection as the post-boot variant, without the files join. It yields cloud folders
        /// directly under a root node that are folders, available, created after the cut-off and
        /// not yet excluded.
        /// </summary>
        private void InnerExcludeCloudFoldersInRootBeforeColdBoot(
            SQLiteConnection conn,
            string cloudAlias,
            string syncAlias,
            ExcludedFolderReason reason = ExcludedFolderReason.None)
        {
            var notExistInCloudQuery =
                $@"select n.*
from {cloudAlias}.nodes n
    inner join {cloudAlias}.node_parents np on n.id = np.node_id
    inner join {cloudAlias}.nodes parent on np.node_parent_id = parent.id and parent.isRoot
    left outer join {syncAlias}.excluded_folders e on e.node_id = n.id
where
    e.node_id is null and
    n.kind = ? and
    n.status = ? and
    n.createdDate > ?";
            InnerExcludeCloudFoldersInRoot(conn, notExistInCloudQuery, reason);
        }

        private void InnerExcludeCloudFoldersInRoot(
            SQLiteConnection conn,
            string cloudAlias,
            string syncAlias,
            ExcludedFolderReason reason = ExcludedFolderReason.None)
        {
            // Adds a files join to the pre-boot query. A root-level folder is picked only when it
            // has neither a files row nor an exclusion row. The three parameters are bound as
            // kind, status, then creation cut-off.
            var notExistInCloudQuery =
                $@"select n.*
from {cloudAlias}.nodes n
    inner join {cloudAlias}.node_parents np on n.id = np.node_id
    inner join {cloudAlias}.nodes parent on np.node_parent_id = parent.id and parent.isRoot
    left outer join {syncAlias}.files f on f.node_id = n.id
    left outer join {syncAlias}.excluded_folders e on e.node_id = n.id
where
    f.id is null and
    e.node_id is null and
    n.kind = ? and
    n.status = ? and
    n.createdDate > ?";
            InnerExcludeCloudFoldersInRoot(conn, notExistInCloudQuery, reason);
        }

        /// <summary>
        /// Shared tail of both exclusion variants. It binds Folder, Available and the cut-off to
        /// the given query and inserts one exclusion row per returned node.
        /// </summary>
        private void InnerExcludeCloudFoldersInRoot(
            SQLiteConnection conn,
            string query,
            ExcludedFolderReason reason = ExcludedFolderReason.None)
        {
            // Checked here as well because ColdBootFilesTable and
            // GetModifiedNodesAndPopulateNewDownloads call in without going through
            // ExcludeCloudFoldersInRoot.
            if (!_customerSettings.ExcludeNewCloudFolders)
            {
                return;
            }

            var rootPath = PathEx.NormalizePathWithTrailingSlash(_customerSettings.SyncPath);
            // When the cut-off has never been stored, the minimum date is used, so every
            // qualifying root folder is excluded.
            var excludedFoldersLastModified = ExcludedFoldersLastModified ?? DateTimeOffset.MinValue.ToUniversalTime();
            var nodes = conn.Query<Node>(
                query,
                NodeKind.Folder,
                NodeStatus.Available,
                excludedFoldersLastModified);

            // Each folder's path is the sync root plus its local name, with a trailing separator.
            // For example, SyncPath C:\Sync and cloud folder Photos give C:\Sync\Photos\, the form
            // IsFolderExcluded compares against.
            var excludedFolders = nodes.Select(
                x =>
                    new ExcludedFolderRecord {
                        Name = x.Name,
                        NodeId = x.NodeId,
                        Path = PathEx.NormalizePathWithTrailingSlash(
                            System.IO.Path.Combine(rootPath, PathEx.GetLocalName(x.Name))),
                        Reason = reason
                    });

            // The false argument skips InsertAll's own transaction, so the insert uses the
            // connection it is handed.
            conn.InsertAll(excludedFolders, false);
        }

        /// <summary>
        /// Clears the five tables in separate writes, in this order. No notifications are raised.
        /// </summary>
        public void DeleteAll()
        {
            Write(conn => conn.DeleteAll<ExcludedFolderRecord>());
            Write(conn => conn.DeleteAll<FilesSyncRecord>());
            Write(conn => conn.DeleteAll<Node>());
            Write(conn => conn.DeleteAll<NodeParentRecord>());
            Write(conn => conn.DeleteAll<SettingRecord>());
        }

        /// <summary>
        /// Register to this event to get notified when the exclude folder table is modified
        /// </summary>
        public IObservable<Unit> ExcludedFolderChanged => _excludedFolderChangedSubject;

        /// <summary>
        /// Register to this event to get notified when a file has a change in its status
        /// </summary>
        public IObservable<StatusChanged> StatusChanged => _statusChangedSubject;

        /// <summary>
        /// Register to this event to get notified if a file's children is updated
        /// </summary>
        public IObservable<string> ParentPathChanged => _parentPathChangedSubject;

        /// <summary>
        /// Lists FilesSyncRecords representing the excluded folders
        /// </summary>
        /// <returns>List of all excluded folder records</returns>
        public IReadOnlyCollection<ExcludedFolderRecord> ListExcludedFolders()
        {
            // Returns every exclusion row unfiltered.
            return Read(conn => conn.Query<ExcludedFolderRecord>("select * from \"excluded_folders\""));
        }

        /// <summary>
        /// Exact match on the trailing-separator form. C:\Sync\A and C:\Sync\A\ give the same
        /// answer, and subfolders of an excluded folder do not match.
        /// </summary>
        public bool IsFolderExcluded([NotNull] String folderPath)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException(nameof(folderPath));
            }

            var path = PathEx.NormalizePathWithTrailingSlash(folderPath);

            return Read(conn => conn.Table<ExcludedFolderRecord>().Where(x => x.Path == path).Any());
        }

        [CanBeNull]
        public ExcludedFolderRecord GetExcludedFolderByPath([NotNull] String folderPath)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException(nameof(folderPath));
            }

            var path = PathEx.NormalizePathWithTrailingSlash(folderPath);

            // Same normalization as IsFolderExcluded, but returns the row, or null when there is
            // none.
            return Read(conn => conn.Table<ExcludedFolderRecord>().Where(x => x.Path == path).FirstOrDefault());
        }

        [CanBeNull]
        public ExcludedFolderRecord GetExcludedFolderByNodeId([NotNull] string nodeId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }
            
            return Read(conn => conn.Table<ExcludedFolderRecord>().Where(x => x.NodeId == nodeId).FirstOrDefault());
        }

        /// <summary>
        /// Tell whether the specified path is the subfolder of any excluded folders
        /// </summary>
        /// <param name="folderPath">The folder path to check whether has excluded children</param>
        /// <returns>true when folderPath is excluded in db</returns>
        public bool PathHasExcludedChildren([NotNull]string folderPath)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException(nameof(folderPath));
            }

            // Prefix match on the trailing-separator form. For C:\Sync, any exclusion starting
            // with C:\Sync\ counts, including C:\Sync\Photos\. An exclusion equal to the folder
            // itself also counts.
            return Read(conn => conn.ExecuteScalar<int>(
                    "select count() from excluded_folders where path like ? || '%'",
                    PathEx.NormalizePathWithTrailingSlash(folderPath)) > 0);
        }

        /// <summary>
        /// Delete ExcludedFolderRecord from database
        /// </summary>
        /// <param name="excludedFolder">The ExcludedFolderRecord to delete in database</param>
        /// <returns>true if the record is deleted</returns>
        public bool DeleteRecord([NotNull] ExcludedFolderRecord excludedFolder)
        {
            if (excludedFolder == null)
            {
                throw new ArgumentNullException(nameof(excludedFolder));
            }

            // Wraps the single record so both overloads share the same transaction and
            // notifications.
            return DeleteRecord(new[] { excludedFolder });
        }

        /// <summary>
        /// Delete set of ExcludedFolderRecord from database
        /// </summary>
        /// <param name="excludedFolders">The ExcludedFolderRecord list to delete in database</param>
        /// <returns>true if the records are deleted</returns>
        public bool DeleteRecord([NotNull] IEnumerable<ExcludedFolderRecord> excludedFolders)
        {
            if (excludedFolders == null)
            {
                throw new ArgumentNullException(nameof(excludedFolders));
            }

            // Materialized once, because the sequence is used in the transaction and again for
            // notifications.
            var toDelete = excludedFolders.ToList();
            var completed = TransactionWrite(conn =>
            {
                var allDeleted = true;
                foreach (var excludedFolder in toDelete)
                {
                    // Each exclusion row must delete exactly one row. Once one fails, the &&
                    // short-circuits, so the rest are not deleted and no file rows are touched.
                    allDeleted = allDeleted && conn.Delete(excludedFolder) == 1;
                }
                if (allDeleted)
                {
                    foreach (var excludedFolder in toDelete)
                    {
                        // File rows at and under each excluded path are then removed too, children
                        // included.
                        allDeleted = allDeleted &&
                                     InternalDeleteFileRecordsByPath(conn, excludedFolder.Path);
                    }
                }
                return allDeleted;
            });

            // Notifications fire only when every step reported success: one table-changed signal,
            // then one parent-path signal per removed folder.
            if (completed)
            {
                NotifyExcludedFolderChanged();

                foreach (var excludedFolder in toDelete)
                {
                    NotifyParentPathChanged(excludedFolder.Path);
                }
            }

            return completed;
        }

        public bool SaveRecord(
            [NotNull]ExcludedFolderRecord excludedFolder)
        {
            if (excludedFolder == null)
            {
                throw new ArgumentNullException(nameof(excludedFolder));
            }

            // InsertOrReplace either inserts or overwrites the row with the same key, and success
            // means exactly one row written.
            var completed = Write(conn => conn.InsertOrReplace(excludedFolder)) == 1;
            if (completed)
            {
                NotifyExcludedFolderChanged();
            }
            return completed;
        }

        public bool InsertExcludedFolderRecords([NotNull] List<ExcludedFolderRecord> excludedFolderRecords)
        {
            if (excludedFolderRecords == null)
            {
                throw new ArgumentNullException(nameof(excludedFolderRecords));
            }

            // Succeeds only when every record reported one written row. An empty list succeeds and
            // still raises the change signal.
            var completed = TransactionWrite(
            conn =>
            {
                int insertedCount = 0;
                excludedFolderRecords.ForEach(record => { insertedCount += conn.InsertOrReplace(record); });
                return insertedCount == excludedFolderRecords.Count;
            });

            if (completed)
            {
                NotifyExcludedFolderChanged();
            }
            return completed;
        }

        /// <summary>
        /// Normalizes to the no-trailing-separator form used in files.local_path before the exact
        /// lookup.
        /// </summary>
        public SyncStatus GetReportedStatus([NotNull]string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            path = PathEx.NormalizePathWithoutTrailingSlash(path);

            return Read(conn => conn.ExecuteScalar<SyncStatus>("select reported_status from files where local_path = ?", path));
        }

        public bool AnyRecordsHaveStatusByNodeIds(SyncStatus status, params string[] nodeIds)
        {
            if (nodeIds == null)
            {
                throw new ArgumentNullException(nameof(nodeIds));
            }

            // Ids are inlined as quoted literals with each single quote doubled. For example, a
            // and b'c become ('a','b''c'). Only status is a bound parameter.
            var query = $"select count(*) from files where status = ? and node_id in ('" + string.Join("','", nodeIds.Select(id => id?.Replace("'", "''"))) + "')";

            return Read(conn => conn.ExecuteScalar<int>(query, status) > 0);
        }

        [CanBeNull]
        public FilesSyncRecord GetSyncRootFileRecord()
        {
            // The root row is the one flagged IsRoot. If several are flagged, the first returned
            // is used.
            return Read(conn => conn.Table<FilesSyncRecord>().Where(x => x.IsRoot).FirstOrDefault());
        }

        [CanBeNull]
        public string GetNodeIdByLocalPath([NotNull]string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Returns only the node id of the first row at that path.
            path = PathEx.NormalizePathWithoutTrailingSlash(path);

            return Read(conn => conn.ExecuteScalar<string>("select node_id from files where local_path = ? limit 1", path));
        }

        [CanBeNull]
        public FilesSyncRecord GetFileByLocalPath([NotNull]string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            path = PathEx.NormalizePathWithoutTrailingSlash(path);

            return Read(
                conn => conn.Table<FilesSyncRecord>().Where(x => x.LocalPath == path).FirstOrDefault());
        }

        [CanBeNull]
        public FilesSyncRecord GetFileByNodeId([NotNull]string nodeId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            return Read(
                conn => conn.Table<FilesSyncRecord>().Where(x => x.NodeId == nodeId).FirstOrDefault());
        }

        [CanBeNull]
        public FilesSyncRecord GetFileByUuid([NotNull]string uuid)
        {
            if (uuid == null)
            {
                throw new ArgumentNullException(nameof(uuid));
            }

            return Read(
                conn => conn.Table<FilesSyncRecord>().Where(x => x.Uuid == uuid).FirstOrDefault());
        }

        public bool IsLatestFileRecord([NotNull] FilesSyncRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            return Read(conn => IsLatestFileRecord(conn, record));
        }

        /// <summary>
        /// Unsaved records (Id 0) have nothing stored to compare with and count as latest.
        /// Otherwise the row is re-read by Id and compared with the record type's equality. A row
        /// that no longer exists compares as not equal, and a warning is logged.
        /// </summary>
        private static bool IsLatestFileRecord(SQLiteConnection conn, FilesSyncRecord record)
        {
            if (record.Id == 0)
            {
                return true;
            }

            var latest = conn.Table<FilesSyncRecord>().Where(x => x.Id == record.Id).FirstOrDefault();
            var result = record == latest;
            if (!result)
            {
                App.Logger.Warning(
                    "file record was found to not be the latest, {0} != {1}",
                    record,
                    latest);
            }

            return result;
        }

        public int GetFilesCountByParentPath([NotNull]string parentPath)
        {
            if (parentPath == null)
            {
                throw new ArgumentNullException(nameof(parentPath));
            }

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);

            // Counts direct children only: exact match on the normalized parent path.
            return Read(conn => conn.Table<FilesSyncRecord>().Where(x => x.LocalParentPath == parentPath).Count());
        }

        public List<FilesSyncRecord> GetAllByParentPath([NotNull]string parentPath, bool excludePending)
        {
            if (parentPath == null)
            {
                throw new ArgumentNullException(nameof(parentPath));
            }

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);

            return Read(
                conn =>
                {
                    // Direct children with a local path. Rows for downloads not yet given a path
                    // are skipped.
                    var q = conn.Table<FilesSyncRecord>()
                        .Where(x => x.LocalPath != null)
                        .Where(x => x.LocalParentPath == parentPath);

                    if (excludePending)
                    {
                        // Depends on SyncStatus ordering: Synced and every value above it are
                        // treated as finished, and lower values as pending.
                        q = q.Where(x => x.Status >= SyncStatus.Synced);
                    }
                    return q.ToList();
                });
        }

        public bool HasUnsyncedChildren([NotNull]string parentPath)
        {
            if (parentPath == null)
            {
                throw new ArgumentNullException(nameof(parentPath));
            }

            // The parent is matched both exactly and by prefix with a trailing separator. For
            // C:\Sync\A, parent paths C:\Sync\A and C:\Sync\A\B\C qualify, but C:\Sync\AB does
            // not.
            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);

            // Parent path equal or LIKE prefix match under a separator, so every descendant is
            // included, not just direct children. The trailing arguments go beyond the two '?' in this query.
            var unsyncedChildrenQuery =
                $@"select f.* from files f where (f.local_parent_path = ? or f.local_parent_path like ? || '%') and f.local_path is not null and (((f.cloud_status & {(int)CloudStatus.Unsynced}) = {(int)CloudStatus.Unsynced} and f.node_id is not null) or f.node_id is null) limit 1";

            return Read((conn) =>
            {
                // A descendant counts as unsynced when it is linked and has the Unsynced cloud
                // flag, or when it has no node at all. The query stops at the first match.
                return conn.Query<FilesSyncRecord>(unsyncedChildrenQuery, parentPath, PathEx.NormalizePathWithTrailingSlash(parentPath), CloudStatus.Unsynced, CloudStatus.Unsynced).Any();
            });
        }

        public bool HasSyncedChildren([NotNull]string parentPath)
        {
            if (parentPath == null)
            {
                throw new ArgumentNullException(nameof(parentPath));
            }

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);

            return Read(conn =>
            {
                // Direct children only, requiring status Synced and a LastSynced time.
                return conn.Table<FilesSyncRecord>()
                    .Where(
                        x => x.LocalParentPath == parentPath && x.Status == SyncStatus.Synced &&
                             x.LastSynced != null).Any();
            });
        }

        public bool HasIgnoredChildren([NotNull]string parentPath)
        {
            if (parentPath == null)
            {
                throw new ArgumentNullException(nameof(parentPath));
            }

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);

            return Read(conn =>
            {
                // Direct children only, with status Ignored.
                return conn.Table<FilesSyncRecord>()
                    .Where(
                        x => x.LocalParentPath == parentPath && x.Status == SyncStatus.Ignored)
                    .Any();
            });
        }

        /// <summary>
        /// Gets all possible reportable statuses
        /// </summary>
        /// <returns>list of aggregated reportable statuses</returns>
        public IReadOnlyCollection<FolderStatusRecord> ComputeBubbledStatus()
        {
            // Aggregates the child file statuses states that are not at parity (reported_status <> status), respective of
            // their parents.
            // It returns each status that is relevant.
            var query = $@"select folder.local_path as folder_path, count(*) as file_count, file.status as status
                    from files folder
                    inner join (select local_path, local_parent_path, status from files where target_type = ? AND status <> ? AND status <> ?) file
                        on file.local_parent_path || '{PathEx.DirectorySeparatorString}' like folder.local_path || '{PathEx.DirectorySeparatorString}%' AND folder.reported_status <> file.status
                    where folder.target_type = ?
                    group by folder.local_path, file.status
                union
                select folder.local_path as folder_path, count(*) as file_count, ? as status
	                from files folder
	                where not exists (select file.id from files file where file.target_type = ? AND file.status <> ? AND file.status <> ? AND file.local_parent_path || '{PathEx.DirectorySeparatorString}' like folder.local_path || '{PathEx.DirectorySeparatorString}%')
	                    AND folder.target_type = ? AND folder.reported_status <> ?
	                group by folder.local_path";

            // Ten arguments bound in placeholder order, five per half of the union: file type, the
            // two skipped statuses, folder type, and the status compared with the folder's
            // reported status.
            var queryArgs = new object[]
            {
                TargetType.File,
                SyncStatus.Synced,
                SyncStatus.Ignored,
                TargetType.Folder,
                SyncStatus.Synced,

                TargetType.File,
                SyncStatus.Synced,
                SyncStatus.Ignored,
                TargetType.Folder,
                SyncStatus.Synced,
            };

            // Appending the separator to both sides makes the LIKE a descendant test at any depth.
            // For example, file parent C:\Sync\A\B becomes C:\Sync\A\B\, which matches folder
            // C:\Sync\A\%, while C:\Sync\AB\ does not.
            var rawPathResult = Read(
                conn =>
                {
                    var result = conn.Query<FolderStatusRecord>(query, queryArgs);

                    return result;
                });

            // Reduce the output by discarding (non-reportable) statuses that are lower
            var results =
                rawPathResult.Where(
                        x => x.Status != SyncStatus.None)
                    .GroupBy(r => r.FolderPath)
                    .Select(g => g.OrderByDescending(p => p, FolderStatusRecord.Comparer).First());

            return new ReadOnlyCollection<FolderStatusRecord>(results.ToList());
        }

        /// <summary>
        /// Bulk update folder statuses level by level, deepest first, so that all children are guaranteed to be updated prior to parent.
        /// </summary>
        public void UpdateFolderStatuses()
        {
            // Rebuilds every folder's reported status from its children, deepest level first, in
            // one transaction. The bulk-update event is published only if the transaction reports
            // success.
            var completed = TransactionWrite(
                conn =>
                {
                    var stopWatch = System.Diagnostics.Stopwatch.StartNew();

                    // First build a temporary table which will hold the hierarchy of folders.
                    // Dropping first to ensure the table is clean even if last execution was interrupted
                    conn.Execute("drop table if exists folder_level_tbl;");
                    conn.Execute(@"create temporary table if not exists folder_level_tbl (id INTEGER, path VARCHAR, level INTEGER);");

                    // Walks down from the root folder row (level 0), giving each folder its
                    // parent's level plus one. Folders whose reported status is Ignored are not
                    // entered, and neither is anything below them. insert or ignore tolerates
                    // duplicate ids.
                    var update_folder = @"insert or ignore into folder_level_tbl (id, path, level)
                                            with recursive folder_level(id, path, level) as
                                              (select id,
                                                      local_path,
                                                      0 as level
                                                 from files
                                                 where root = 1 and target_type = 2
                                               union all
                                               select folder.id,
                                                      local_path,
                                                      folder_level.level + 1
                                                 from files folder
                                                 inner join folder_level on folder.local_parent_path = folder_level.path
                                                 where folder.local_path IS NOT NULL and folder.target_type = ? and folder.reported_status != ?)
                                            select id, path, level from folder_level;";

                    conn.Execute(update_folder, TargetType.Folder, SyncStatus.Ignored);

                    // Index folder_level_tbl for performance enhancement
                    conn.Execute(@"create index if not exists IX_depth on folder_level_tbl(level);");


                    // Run an aggregate from the deepest level up, ensuring that for each row we update, its children
                    // have already been updated.
                    var query = "select max(level) from folder_level_tbl;";
                    // The deepest level drives the loop below. With only the root present, it is 0
                    // and no update runs.
                    var max_level = conn.ExecuteScalar<int>(query);
                    // Child statuses map as follows: anything up to Completing counts as
                    // Processing, and Errored and Suspended keep their value. The smallest mapped
                    // value wins; with none, the folder is Synced. For example, children {Synced,
                    // Errored} give Errored, and an empty folder gives Synced. Subfolders
                    // contribute their reported status and files their own status.
                    var update_reported_status = $@"update files
                        set reported_status = (select ifnull(min(case when aggregate_status <= {(int)SyncStatus.Completing} then {(int)SyncStatus.Processing}
                                                    when aggregate_status = {(int)SyncStatus.Errored} then {(int)SyncStatus.Errored}
                                                    when aggregate_status = {(int)SyncStatus.Suspended} then {(int)SyncStatus.Suspended} end), {(int)SyncStatus.Synced})
					                            from
					                            (select distinct (case when f.target_type = {(int)TargetType.Folder} then reported_status WHEN f.target_type = {(int)TargetType.File} then status end) as aggregate_status
					                            from files f
					                            where f.local_parent_path = files.local_path))
                        where files.local_path IN (select path from folder_level_tbl where level = ?);";

                    // Goes from the deepest level up to 1, so a folder is recomputed only after
                    // all its subfolders. Level 0, the root, is left to UpdateRootFolderStatus.
                    for (int level = max_level; level > 0; level--)
                    {
                        conn.Execute(update_reported_status, level);
                    }

                    App.Logger.Debug(
                        $"UpdateFolderStatus: Time taken to update folder status for entire sync folder is {stopWatch.ElapsedMilliseconds} millis.");

                    return true;
                });

            if (completed)
            {
                _eventService.Publish(new FolderStatusBulkUpdateEvent());
            }
        }

        /// <summary>
        /// Marks every ancestor folder between the record and the sync root as Processing, so a
        /// change shows at once without a full roll-up. Ignored folders keep their status.
        /// </summary>
        private void UpdateParentFolderHeirarchyReportedStatusToProcessing(
            FilesSyncRecord record,
            SQLiteConnection conn)
        {
            if (record.LocalParentPath == null)
            {
                return;
            }

            var folderHierarchy = new List<string>();

            var rootPath = PathEx.NormalizePathWithoutTrailingSlash(_customerSettings.SyncPath);
            var currentPath = PathEx.NormalizePathWithoutTrailingSlash(record.LocalParentPath);

            // Climbs parent by parent until the sync root. For example, root C:\Sync and parent
            // C:\Sync\A\B collect C:\Sync\A\B and then C:\Sync\A. A path outside the root stops
            // when there is no further parent.
            while (currentPath != rootPath)
            {
                // Escaped because the paths are pasted between quotes in the IN list rather than
                // bound.
                folderHierarchy.Add(BaseDatabase.EscapeString(currentPath));
                var currentPathSuper = PathEx.GetParentPathLong(currentPath);
                if (currentPathSuper == null)
                {
                    break;
                }
                currentPath = PathEx.NormalizePathWithoutTrailingSlash(currentPathSuper);
            }

            // A record directly in the root has no ancestors to update.
            if (folderHierarchy.Count == 0)
            {
                return;
            }

            var updateQuery =
                "update files set reported_status = ? where status != ? and local_path in ('" +
                string.Join("','", folderHierarchy) +
                "');";
            conn.Execute(updateQuery, SyncStatus.Processing, SyncStatus.Ignored);
        }

        /// <summary>
        /// Rolls all non-root statuses into the root row. Only Processing-range and Errored values
        /// map, so a tree whose only non-Synced records are Suspended still reports Synced. The
        /// root is then re-read and announced. Always returns true.
        /// </summary>
        public bool UpdateRootFolderStatus()
        {
            // Aggregates all non-root statuses into a single status for the root record.
            var aggregateTransferStatuses = $@"select ifnull(min(case when status <= {(int)SyncStatus.Completing} then {(int)SyncStatus.Processing}
                                                           when status = {(int)SyncStatus.Errored} then {(int)SyncStatus.Errored} end), {(int)SyncStatus.Synced})
                                    from (select distinct status from files where root <> 1)";
            var updateQuery =
                $"update files set reported_status = ({aggregateTransferStatuses}) where root = 1";

            Write(conn => conn.Execute(updateQuery));
            _eventService.Publish(new RootFolderStatusEvent());
            
            var rootFile = GetSyncRootFileRecord();
            if (rootFile != null)
            {
                NotifyStatusChanged(rootFile.LocalPath, rootFile.ReportedStatus, rootFile.TargetType == TargetType.Folder);
            }

            return true;
        }

        public bool BulkUpdateFolderReportedStatus()
        {
            // Sets each folder to the lowest status among all its descendants, matched by prefix and separator,
            // or to Synced when it has none.
            var query = $@"update files
set reported_status = ifnull(
    (select min(file.status) as status
    from files folder
        inner join files file on file.local_parent_path || '{PathEx.DirectorySeparatorString}' like folder.local_path || '{PathEx.DirectorySeparatorString}%'
    where folder.node_id = files.node_id
    group by folder.local_path), {(int)SyncStatus.Synced})
	where target_type={(int)TargetType.Folder};";

            // Runs as one statement, with no events published. Always returns true.
            Write(conn => conn.Execute(query));

            return true;
        }

        /// <summary>
        /// Deletes a file record in the database
        /// </summary>
        /// <param name="record">the record to delete</param>
        /// <param name="deleteChildren">should its children be deleted too</param>
        /// <param name="forceDelete">
        /// should the delete ignore the check for whether this record
        /// is the latest record, so deleting an older record is inevitable
        /// </param>
        /// <returns>whether the delete was successful</returns>
        public bool DeleteFile(
            FilesSyncRecord record,
            bool deleteChildren = true,
            bool forceDelete = false)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // A record never saved has no row, so nothing is attempted.
            if (record.Id == 0)
            {
                return false;
            }

            // The stale check and the path, node and id deletes all share one transaction.
            var deleted = TransactionWrite(conn => InternalDeleteFile(conn, record, deleteChildren, forceDelete));

            if (deleted)
            {
                if (deleteChildren)
                {
                    NotifyParentPathChanged(record.LocalPath);
                }

                // After a delete, the in-memory record is presented as Synced, so listeners see
                // the item settle rather than stay pending.
                record.Status = SyncStatus.Synced;
                record.CloudStatus = CloudStatus.Synced;
                record.LastSynced = DateTimeOffset.Now;
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return deleted;
        }

        /// <summary>
        /// Unless forced, a record that differs from its stored row is refused, so a caller holding
        /// an old copy cannot remove newer data. Deletion then goes by path, by node subtree, and
        /// finally by id. Each step verifies with a count.
        /// </summary>
        private bool InternalDeleteFile(
            SQLiteConnection conn,
            FilesSyncRecord record,
            bool deleteChildren,
            bool forceDelete)
        {
            if (!forceDelete && !IsLatestFileRecord(conn, record))
            {
                return false;
            }

            var result = true;
            if (!string.IsNullOrWhiteSpace(record.LocalPath))
            {
                result = InternalDeleteFileRecordsByPath(conn, record.LocalPath, deleteChildren);
            }

            if (!string.IsNullOrWhiteSpace(record.NodeId))
            {
                // The node step runs only if the path step succeeded.
                result = result && InternalDeleteNodeByNodeId(conn, record.NodeId, deleteChildren);
            }

            if (record.Id > 0)
            {
                conn.Delete(record);
                // Verified by counting after the delete, rather than trusting the delete's
                // returned row count.
                result = result && conn.ExecuteScalar<int>("select count(*) from files where id = ?", record.Id) == 0;
            }

            return result;
        }

        /// <summary>
        /// Without deleteChildren, only the exact path is removed. With it, every row under the
        /// path goes first. For C:\Sync\A, rows with parent C:\Sync\A or C:\Sync\A\… are removed,
        /// but not C:\Sync\AB.
        /// </summary>
        private static bool InternalDeleteFileRecordsByPath(SQLiteConnection conn, string path, bool deleteChildren = true)
        {
            var result = true;
            path = PathEx.NormalizePathWithoutTrailingSlash(path);

            if (deleteChildren)
            {
                conn.Execute("delete from files where local_parent_path = ? or local_parent_path like ? || '%'", path, PathEx.NormalizePathWithTrailingSlash(path));
                result = conn.ExecuteScalar<int>("select count(*) from files where local_parent_path = ? or local_parent_path like ? || '%'", path, PathEx.NormalizePathWithTrailingSlash(path)) == 0;
            }

            // The row at the path itself is removed only if no children remain.
            if (result)
            {
                conn.Execute("delete from files where local_path = ?", path);
                result = conn.ExecuteScalar<int>("select count(*) from files where local_path = ?", path) == 0;
            }

            return result;
        }

        /// <summary>
        /// Saves a <see cref="FilesSyncRecord"/> and related entities in the database, in a transaction
        /// </summary>
        /// <param name="record">The file object to save</param>
        /// <param name="lastSyncNode">
        /// The equivalent node prior to file record update.
        /// This will be saved synchronously with the update
        /// if properties are not equal.
        /// </param>
        /// <returns>boolean indicating whether save was successful</returns>
        public bool SaveFile(
            FilesSyncRecord record,
            Node lastSyncNode = null)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Processing is reserved for SetProcessing, which also marks ancestor folders. Saving
            // a Processing record here throws.
            Require.AreNotEqual(
                record.Status,
                SyncStatus.Processing,
                nameof(record.Status),
                $"Cannot save a record with the status of {nameof(SyncStatus.Processing)}, use {nameof(SetProcessing)}() method.");

            bool saved = false;
            try
            {
                // Notifications sit in finally but are guarded by saved, so nothing fires when the
                // transaction throws or returns false.
                saved = TransactionWrite((conn) => InternalSaveFile(
                    conn,
                    record,
                    lastSyncNode));
            }
            finally
            {
                if (saved)
                {
                    NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                    _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());

                    // Runs after the row is saved. If the metadata store refuses the record, this
                    // throws even though the database change is already in place.
                    if (record.LocalPath != null && !_syncMetadata.Set(record))
                        throw new System.UnauthorizedAccessException("Failed to set metadata for " + record.LocalPath);
                }
            }

            return saved;
        }

        private bool InternalSaveFile(
            SQLiteConnection conn,
            FilesSyncRecord record,
            Node lastSyncNode = null)
        {
            // Keeps generating 32-hex-digit GUIDs until one is not already in use, because uuid
            // carries a unique index.
            if (string.IsNullOrWhiteSpace(record.Uuid))
            {
                while (true)
                {
                    var uuid = Guid.NewGuid().ToString("N");
                    if (conn.Table<FilesSyncRecord>().Where(x => x.Uuid == uuid).Any())
                    {
                        continue;
                    }

                    record.Uuid = uuid;
                    break;
                }
            }

            // Inserts or updates the row first. UpdateStatus then applies status-specific columns
            // (retries, next_retry, cloud_status, retry timer) that a plain save does not compute.
            var completed = UpdateOrInsertFileRecord(conn, record);

            completed = completed && UpdateStatus(
                    record,
                    record.Status,
                    record.StatusChanged,
                    record.ErrorCode,
                    record.RetryReason);

            // The node snapshot is stored only after the record and status succeeded, through the
            // same node-saving routine as SaveNode.
            if (lastSyncNode != null)
            {
                completed = completed && InternalSaveNode(conn, lastSyncNode);
            }

            return completed;
        }

        /// <summary>
        /// Reset all sync entries in this database from a Processing transfer state
        /// to Waiting to make it ready for the next execution.
        /// </summary>
        public int ResetNonFinalizedToWaiting()
        {
            // The affected rows are read first, inside the transaction, so each can be announced
            // after the update. The root row is never reset.
            var records = TransactionWrite(conn =>
            {
                var recordsToResetToWaiting = conn.Table<FilesSyncRecord>()
                                    .Where(x => (x.Status & SyncStatus.Processing) != SyncStatus.None && !x.IsRoot)
                                    .ToList();

                conn.Execute(@"update files set status = ?, status_changed = ? where status = ? and root = 0",
                    SyncStatus.Waiting, DateTimeOffset.Now, SyncStatus.Processing);
                return recordsToResetToWaiting;
            });

            foreach (var record in records)
            {
                // The update does not return rows, so the in-memory copies are set to Waiting to
                // match what was written.
                record.Status = SyncStatus.Waiting;
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return records.Count;
        }

        public int ResetErroredToWaiting(TransferError? errorCode = null)
        {
            // Errored rows move to Waiting with the retry timer cleared. Retry counts are kept.
            // The optional error code narrows both the update and the snapshot used for
            // notifications.
            var records = TransactionWrite(conn =>
            {
                var recordsToResetToWaiting = conn.Table<FilesSyncRecord>()
                                    .Where(x => x.Status == SyncStatus.Errored);
                var sql = @"update files set status = ?, status_changed = ?, retry_timer_start = null where status = ?";

                var args = new List<object>
                {
                    SyncStatus.Waiting,
                    DateTimeOffset.Now,
                    SyncStatus.Errored
                };

                if (errorCode.HasValue)
                {
                    sql += " and error_code = ?";
                    args.Add(errorCode);

                    recordsToResetToWaiting = recordsToResetToWaiting.Where(x => x.ErrorCode == errorCode);
                }

                var toResume = recordsToResetToWaiting.ToList();

                conn.Execute(sql, args.ToArray());
                return toResume;
            });

            foreach (var record in records)
            {
                record.Status = SyncStatus.Waiting;
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return records.Count;
        }
        
        public bool ResetRetriesForPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Exact match on the path as given, with no normalization. True only when exactly one
            // row changed.
            return Write(conn => conn.Execute(@"update files set retries = 0, next_retry = null where local_path = ?", path) == 1);
        }

        public bool ResetRetriesForNodeId(string nodeId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            // True only when exactly one row with this node id changed.
            return Write(conn => conn.Execute(@"update files set retries = 0, next_retry = null where node_id = ?", nodeId) == 1);
        }

        public bool ResetLocalId([NotNull] FilesSyncRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Clears the local id, its creation time and the retry timer by row id. The in-memory
            // record is not modified.
            var sql = @"update files set local_id = null, local_id_created = null, retry_timer_start = null where id = ?";
            var recordId = record.Id;
            var updated = Write(conn => conn.Execute(sql, recordId) == 1);

            return updated;
        }

        public bool GenerateLocalId([NotNull] ref FilesSyncRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // A fresh 32-hex-digit id, with its creation time, is written by row id. The caller's
            // record is updated through ref only when exactly one row changed.
            var localId = Guid.NewGuid().ToString("n");
            var idCreated = DateTimeOffset.Now;

            var sql = @"update files set local_id = ?, local_id_created = ? where id = ?";
            var recordId = record.Id;
            var updated = Write(conn => conn.Execute(sql, localId, idCreated, recordId) == 1);
            if (updated)
            {
                record.LocalId = localId;
                record.LocalIdCreated = idCreated;
            }

            return updated;
        }

        /// <summary>
        /// Given the column named by a unique-constraint failure, returns the rows that already
        /// hold the record's local_path or node_id. Any other column returns null.
        /// </summary>
        [CanBeNull]
        public IReadOnlyCollection<FilesSyncRecord> GetConflictingRecords(
            [NotNull] FilesSyncRecord record,
            [NotNull] TableMapping.Column constraintViolatedColumn)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }
            if (constraintViolatedColumn == null)
            {
                throw new ArgumentNullException(nameof(constraintViolatedColumn));
            }

            return Read((conn) =>
            {
                var mapping = conn.GetMapping<FilesSyncRecord>();
                var localPathColumn = mapping.FindColumnWithPropertyName(nameof(FilesSyncRecord.LocalPath));
                var nodeIdColumn = mapping.FindColumnWithPropertyName(nameof(FilesSyncRecord.NodeId));
                var query = $"select * from {mapping.TableName} where ";
                var parameters = new List<object>();
                if (constraintViolatedColumn == localPathColumn)
                {
                    query += "local_path = ?";
                    parameters.Add(record.LocalPath);
                }
                else if (constraintViolatedColumn == nodeIdColumn)
                {
                    query += "node_id = ?";
                    parameters.Add(record.NodeId);
                }
                else
                {
                    return null;
                }

                var result = conn.Query<FilesSyncRecord>(query, parameters.ToArray());
                if (result == null)
                {
                    return null;
                }

                return result.ToList();
            });
        }

        public bool SetWaiting(FilesSyncRecord record, DateTimeOffset statusChanged)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // The root row must never leave Synced. This is checked before any write.
            Require.AreEqual(record.IsRoot, false, nameof(record), "Cannot set the root node file record to processing");

            // Latency from the record's Changed time to this transition is reported as a metric.
            var elapsedMillis = Convert.ToInt64((DateTimeOffset.Now - record.Changed).TotalMilliseconds);
            App.AddHealthMetricWithDimensions(
                HealthMetrics.SyncStatus.Latency,
                elapsedMillis,
                new Dictionary<Enum, object> { { SyncStatus.Waiting, SyncStatus.Waiting.ToString() } });

            // Returning to Waiting gives back one retry, never below zero: 3 becomes 2, and 0
            // stays 0.
            var query = @"update files set status = ?, status_changed = ?, retries = max(retries - 1, 0) where id = ?";
            var queryArgs = new List<object>
            {
                TransferStatus.Waiting,
                statusChanged,
                record.Id
            };

            var updated = Write(conn => conn.Execute(query, queryArgs.ToArray()) == 1);

            // The in-memory status is set whether or not the row changed. Only notifications
            // depend on the update.
            record.Status = SyncStatus.Waiting;
            record.StatusChanged = statusChanged;
            if (updated)
            {
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return updated;
        }

        public bool SetProcessing(FilesSyncRecord record, DateTimeOffset statusChanged)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            Require.AreEqual(record.IsRoot, false, nameof(record), "Cannot set the root node file record to processing");

            var elapsedMillis = Convert.ToInt64((DateTimeOffset.Now - record.Changed).TotalMilliseconds);
            App.AddHealthMetricWithDimensions(
                HealthMetrics.SyncStatus.Latency,
                elapsedMillis,
                new Dictionary<Enum, object> { { SyncStatus.Processing, SyncStatus.Processing.ToString() } });

            // Update the status of the file itself
            var query = @"update files set status = ?, status_changed = ? where id = ?";
            var queryArgs = new List<object>
            {
                TransferStatus.Processing,
                statusChanged,
                record.Id
            };

            // The status change and the ancestor marking happen in one transaction, so folders
            // never show Processing for a record that did not change.
            var completed = TransactionWrite(conn =>
            {
                var c = conn.Execute(query, queryArgs.ToArray()) == 1;
                if (c)
                {
                    record.Status = SyncStatus.Processing;
                    record.StatusChanged = statusChanged;
                }

                // Mark the parent folders' reported status as processing
                if (c)
                {
                    UpdateParentFolderHeirarchyReportedStatusToProcessing(record, conn);
                }

                return c;
            });

            if (completed)
            {
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return completed;
        }

        public bool UpdateLocalPath(FilesSyncRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Only a record already in Processing may move this way. Any other status must go
            // through SaveFile.
            Require.AreEqual(
                record.Status,
                SyncStatus.Processing,
                nameof(record.Status),
                $"Cannot update status if not Processing in UpdateLocalPath() method, use SaveFile() method.");

            // Update the status of the file itself
            var localPath = record.LocalPath;
            var localParentPath = record.LocalParentPath;
            var localName = record.LocalName;
            var updated = Write(conn => conn.Execute(
                "update files set local_path = ?, local_name = ?, local_parent_path = ? where id = ?",
                localPath,
                localName,
                localParentPath,
                record.Id))
                == 1;

            if (updated)
            {
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());

                // Same metadata rule as SaveFile: refusal throws after the row is already updated.
                if (record.LocalPath != null && !_syncMetadata.Set(record))
                    throw new System.UnauthorizedAccessException("Failed to set metadata for " + record.LocalPath);
            }

            return updated;
        }

        public bool SetFinalizedChildrenOfFolderPathToWaiting([NotNull] string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The trailing separator keeps the folder's own row out and keeps sibling folders out.
            // For C:\Sync\A\, rows under it match, but C:\Sync\A and C:\Sync\AB do not.
            path = PathEx.NormalizePathWithTrailingSlash(path);

            // Fired before the update.
            NotifyParentPathChanged(path);

            // Every status numerically above Processing is sent back to Waiting, so finished
            // descendants are re-examined. Always returns true.
            Write(conn => conn.Execute(
                "update files set status = ?, status_changed = ? where (local_path like ? || '%' OR local_parent_path || ? like ? || '%') AND status > ?",
                SyncStatus.Waiting,
                DateTimeOffset.Now,
                path,
                PathEx.DirectorySeparatorString,
                path,
                SyncStatus.Processing));

            return true;
        }

        /// <summary>
        /// Changes all records in the sync database that have their local_path or local_parent_path
        /// starting with <paramref name="oldPath"/> to instead have <paramref name="newPath"/> as the prefix
        /// </summary>
        /// <param name="oldPath">the old path to replace with <paramref name="newPath"/></param>
        /// <param name="newPath">the new path to replace <paramref name="oldPath"/></param>
        /// <returns>
        /// true if update was successful, false if not
        /// (unlikely because this returns true despite may not able to find any records with oldPath prefix)
        /// </returns>
        public bool UpdateSubFolderPathsForMovedParent([NotNull]string oldPath, [NotNull] string newPath)
        {
            if (oldPath == null)
            {
                throw new ArgumentNullException(nameof(oldPath));
            }
            if (newPath == null)
            {
                throw new ArgumentNullException(nameof(newPath));
            }

            oldPath = PathEx.NormalizePathWithoutTrailingSlash(oldPath);
            newPath = PathEx.NormalizePathWithoutTrailingSlash(newPath);

            NotifyParentPathChanged(oldPath);
            NotifyParentPathChanged(newPath);

            // replace() acts on the whole string, and update or replace overwrites rows that would
            // collide on a unique column. For example, moving C:\Sync\A to C:\Sync\B turns
            // C:\Sync\A\x.txt into C:\Sync\B\x.txt and its parent into C:\Sync\B. The folder's own
            // row does not match the LIKE.
            var query = "update or replace files set local_path = replace(local_path, ?, ?), local_parent_path = replace(local_parent_path, ?, ?) where local_path like ?";
            return TransactionWrite(conn =>
            {
                var result = conn.Execute(query, oldPath, newPath, oldPath, newPath, PathEx.NormalizePathWithTrailingSlash(oldPath) + "%");
                App.Logger.Debug("mass moved {0} records from {1} to {2} in the database", result, oldPath, newPath);
                return true;
            });
        }

        /// <summary>
        /// Central status setter. It validates the target, computes retry and backoff fields per
        /// status, writes one row, and mirrors the change into the record and listeners only when
        /// exactly one row was updated.
        /// </summary>
        public bool UpdateStatus(
            FilesSyncRecord record,
            SyncStatus status,
            DateTimeOffset statusChanged,
            TransferError errorCode,
            RetryReason retryReason)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            Require.AreNotEqual(
                status,
                SyncStatus.Processing,
                nameof(status),
                $"Cannot update status to {nameof(SyncStatus.Processing)} in {nameof(UpdateStatus)}() method, use {nameof(SetProcessing)}() method.");

            // An Unknown transfer type is replaced with NonBlocking before any write.
            if (record.TransferType == SyncTransferType.Unknown)
            {
                Assume.ShouldNotHappen($"Cannot set the {nameof(record.TransferType)} of the record to Unknown.");
                record.TransferType = SyncTransferType.NonBlocking;
            }

            // The root row is forced to Synced, whatever status was requested.
            if (record.IsRoot && status != SyncStatus.Synced)
            {
                Assume.ShouldNotHappen(
                    "Cannot update the status of the root node file record to anything other than synced");
                status = SyncStatus.Synced;
            }

            var elapsedMillis = Convert.ToInt64((DateTimeOffset.Now - record.Changed).TotalMilliseconds);

            string query = "";
            var queryArgs = new List<object>();

            int? retries = null;
            DateTimeOffset? nextRetry = null;
            DateTimeOffset? retryTimerStart = null;

            switch (status)
            {
                case SyncStatus.Waiting: // Fall through
                case SyncStatus.Completing:
                    query = "update files set status = ?, status_changed = ?, error_code = ?, retry_reason = ?, retries = ?, next_retry = ?";
                    // With no error, retries reset to 0. Otherwise the stored count plus one is
                    // used. For example, stored 2 with an error gives 3, and that number feeds the
                    // backoff.
                    retries = errorCode == TransferError.None ? 0 : (Read(conn => conn.ExecuteScalar<int>("select retries + 1 from files where id = ?", record.Id)));
                    // Completing with PendingNodeCompleting uses the pending-node backoff, any
                    // other Completing uses the resume backoff, and Waiting uses the error
                    // backoff. next_retry is now plus the backoff for the new retry count.
                    var backoffStrat = status == SyncStatus.Completing
                        ? (retryReason == RetryReason.PendingNodeCompleting
                            ? _pendingNodeNeedsCompletionBackoffStrategy
                            : _waitForResumeCompletionBackoffStrategy)
                        : _errorBackoffStrategy;
                    var backoffTime = backoffStrat.GetBackOff(retries.Value);
                    nextRetry = DateTimeOffset.Now + backoffTime;

                    App.Logger.Information($"[FileSyncDatabase] Setting the next retry to {nextRetry} for backoff time: {backoffTime} for retries ${retries}");

                    queryArgs.AddRange(new object[] { status, statusChanged, errorCode, retryReason, retries, nextRetry });

                    // Keeps the NotSelected flag in cloud_status when the record already has it.
                    if (record.CloudStatus.HasFlag(CloudStatus.NotSelected))
                    {
                        query += ", cloud_status = ?";
                        queryArgs.Add(CloudStatus.NotSelected | record.CloudStatus);
                    }

                    // Waiting for any reason other than NoResumeState or ResumableCompleting
                    // clears the retry timer. The timer starts when a NoResumeState record has
                    // none yet, or when the reason switches into ResumableCompleting or
                    // PendingNodeCompleting. Otherwise the stored timer is left as it is.
                    if (status == SyncStatus.Waiting && (retryReason != RetryReason.NoResumeState && retryReason != RetryReason.ResumableCompleting))
                    {
                        query += ", retry_timer_start = null";
                    }
                    else if ((record.RetryTimerStart == null && retryReason == RetryReason.NoResumeState) ||
                             (retryReason == RetryReason.ResumableCompleting && record.RetryReason != RetryReason.ResumableCompleting) ||
                             (retryReason == RetryReason.PendingNodeCompleting && record.RetryReason != RetryReason.PendingNodeCompleting))
                    {
                        retryTimerStart = DateTimeOffset.Now;
                        query += ", retry_timer_start = ?";
                        queryArgs.Add(retryTimerStart);
                    }

                    break;

                case SyncStatus.Processing:
                    throw new NotSupportedException($"cannot set the status to {status}, use SetProcessing() instead.");

                case SyncStatus.Errored:
                    // Errored forces NonBlocking transfer and clears the retry timer. Retries and
                    // next_retry are left unchanged.
                    query = "update files set status = ?, status_changed = ?, error_code = ?, transfer_type = ?, retry_timer_start = null";
                    queryArgs.AddRange(new object[] { status, statusChanged, errorCode, SyncTransferType.NonBlocking });
                    // don't reset retries, preserve them until Synced status
                    break;
                case SyncStatus.Synced:
                    App.AddHealthMetricWithPivot(
                        HealthMetrics.Reliability.Sync,
                        Pivots.Reliability.Success,
                        1,
                        $"{record} | Retries: {record.Retries}",
                        LogEventLevel.Information);
                    // Synced clears the error, retry counters, next retry, display path and timer,
                    // and sets cloud status to Synced. The error code is always None here,
                    // regardless of the argument.
                    query = "update files set status = ?, status_changed = ?, error_code = ?, transfer_type = ?, cloud_status = ?, retries = 0, next_retry = null, display_path = null, retry_timer_start = null";
                    queryArgs.AddRange(new object[] { status, statusChanged, TransferError.None, SyncTransferType.NonBlocking, CloudStatus.Synced });
                    break;
                case SyncStatus.Ignored:
                    Assume.Assert(record.CloudStatus.HasFlag(CloudStatus.NotSelected), "Ignored records should belong to unselected path");
                    // Ignored marks the row as not selected and unsynced, and resets retry state.
                    query = "update files set status = ?, status_changed = ?, error_code = ?, transfer_type = ?, cloud_status = ?, retries = 0, next_retry = null, retry_timer_start = null";
                    queryArgs.AddRange(new object[] { status, statusChanged, errorCode, SyncTransferType.NonBlocking, CloudStatus.NotSelectedAndUnsynced });
                    break;
                default:
                    throw new NotSupportedException($"cannot set the status to {status} in the database");
            }

            query = query + " where id = ?";
            queryArgs.Add(record.Id);

            // Error latency is reported per error code, and status latency per status. Retrying
            // file and folder metrics are added when a record with earlier retries returns to
            // Waiting.
            if (errorCode != TransferError.None)
            {
                App.AddHealthMetricWithDimensions(
                    HealthMetrics.SyncError.Latency,
                    elapsedMillis,
                    new Dictionary<Enum, object> { { errorCode, errorCode.ToString() } });
            }

            if (status != SyncStatus.None)
            {
                if (status == SyncStatus.Waiting && record.Retries > 0)
                {
                    if (record.TargetType == TargetType.File)
                    {
                        App.AddHealthMetric(HealthMetrics.SyncEngine.FileRetrying, elapsedMillis, record.LocalPath, LogEventLevel.Information);
                    }
                    else if (record.TargetType == TargetType.Folder)
                    {
                        App.AddHealthMetric(HealthMetrics.SyncEngine.FolderRetrying, elapsedMillis, record.LocalPath, LogEventLevel.Information);
                    }
                }

                App.AddHealthMetricWithDimensions(
                    HealthMetrics.SyncStatus.Latency,
                    elapsedMillis,
                    new Dictionary<Enum, object> { { status, status.ToString() } });
            }

            var updated = Write(conn => conn.Execute(query, queryArgs.ToArray()) == 1);

            if (updated)
            {
                // The in-memory retry fields change only when this transition computed them, that
                // is, for Waiting or Completing.
                record.Status = status;
                record.StatusChanged = statusChanged;
                record.ErrorCode = errorCode;
                if (retries.HasValue)
                {
                    record.Retries = retries.Value;
                    record.NextRetry = nextRetry;
                }
                record.RetryTimerStart = retryTimerStart;
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return updated;
        }

        /// <summary>
        /// Marks the given nodes' rows as Waiting uploads with retry reason Reupdate, all in one
        /// transaction. Returns the total rows changed.
        /// </summary>
        public int SetReupdateNodesToWaiting([NotNull]List<string> reupdateNodeIds)
        {
            if (reupdateNodeIds == null)
            {
                throw new ArgumentNullException(nameof(reupdateNodeIds));
            }

            var batchSize = 1000;
            var results = TransactionWrite(conn =>
            {
                int rowsChanged = 0;
                int skip = 0;
                IEnumerable<string> batch;

                // Ids are processed 1000 at a time, so no single IN list grows unbounded. For 2500
                // ids, the batches are 1000, 1000 and 500. A batch under 1000 ends the loop, so
                // 2000 ids end on an empty third batch.
                do
                {
                    batch = reupdateNodeIds.Skip(skip).Take(batchSize);
                    // Ids are inlined with single quotes doubled, as in
                    // AnyRecordsHaveStatusByNodeIds.
                    var query = "update files set status = ?, retry_reason = ?, transfer_type = ? where node_id in ('" + string.Join("','", batch.Select(id => id?.Replace("'", "''"))) + "')";
                    rowsChanged += conn.Execute(query, TransferStatus.Waiting, RetryReason.Reupdate, SyncTransferType.Upload);
                    skip += batch.Count();
                }
                while (batch.Count() >= batchSize);

                return rowsChanged;
            });

            return results;
        }

        public bool UpdateTransferType(FilesSyncRecord record, SyncTransferType transferType)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            var query = @"update files set transfer_type = ? where id = ?";
            // Any changed row counts as success. The record is updated only then.
            var updated = Write(conn => conn.Execute(query, transferType, record.Id))
                          > 0;

            if (updated)
            {
                record.TransferType = transferType;
            }

            return updated;
        }

        public bool UpdateFileSystemInfo(
            FilesSyncRecord record,
            LocalFileSystemObject fso)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            if (fso == null)
            {
                throw new ArgumentNullException(nameof(fso));
            }

            // Only size and modified date are written, by row id, and they are mirrored into the
            // record when exactly one row changed.
            var completed = Write(conn => conn.Execute(
                "update files set size = ?, modified_date = ? where id = ?",
                fso.Size,
                fso.ModifiedDate,
                record.Id)) == 1;

            if (completed)
            {
                record.Size = fso.Size;
                record.ModifiedDate = fso.ModifiedDate;
            }

            return completed;
        }

        /// <summary>
        /// Threshold used by GetReuploadRemaining: reupdate rows below it still count as remaining.
        /// </summary>
        public static readonly TransferStatus FinalizedTransferStatusStartValue = TransferStatus.Completed;

        [NotNull]
        public IReadOnlyCollection<FilesSyncRecord> GetAll(
            DateTimeOffset? retriableBefore = null,
            SyncStatus? filter = null,
            TargetType? targetType = null,
            SyncTransferType? transferType = null,
            int? count = null,
            string orderBy = "local_path asc",
            bool includeRoot = false,
            bool onlyChildrenOfSynced = false,
            bool includeRetriableErrors = false)
        {
            if (orderBy == null)
            {
                throw new ArgumentNullException(nameof(orderBy));
            }

            var alias = "f";
            var query = $@"select {alias}.* from files {alias}";
            var finalQuery = query;

            var queryParams = new List<object>();

            // Keeps only rows whose parent folder row is Synced. The parent path is compared after
            // rtrim removes trailing separators.
            if (onlyChildrenOfSynced)
            {
                finalQuery += $" join files parent_files ON parent_files.status = ? AND rtrim({alias}.local_parent_path, ?) = parent_files.local_path";
                queryParams.Add(SyncStatus.Synced);
                queryParams.Add(PathEx.DirectorySeparatorString);
            }

            // Parameters are appended in placeholder order: join values first, then the WHERE
            // values, then the limit.
            var whereClause = BuildWhereClause(out var whereParams, alias, retriableBefore, filter, targetType, transferType, includeRoot, includeRetriableErrors);
            if (whereParams != null && whereParams.Count > 0)
            {
                queryParams.AddRange(whereParams);
            }

            finalQuery += whereClause;
            // orderBy is pasted after the alias, so it must be a files column expression. The
            // default gives order by f.local_path asc.
            finalQuery += $" order by {alias}.{orderBy}";

            if (count != null)
            {
                finalQuery += $" limit ? ";
                queryParams.Add(count);
            }

            // Runs the built query and copies the rows into a read-only collection.
            var result = Write(conn =>
                conn.Query<FilesSyncRecord>(
                    finalQuery,
                    queryParams.ToArray()));

            var fullResult = result.ToList();

            return new ReadOnlyCollection<FilesSyncRecord>(fullResult);
        }

        public TransferStatsValue GetGlobalStats()
        {
            // One pass over all non-root rows gives counts and byte totals per state. Processing
            // and Completing together count as in progress.
            var query = $@"
            select sum(case when f.status = {(int)SyncStatus.Processing} or f.status = {(int)SyncStatus.Completing} then 1 else 0 end) as {nameof(TransferStatsValue.InProgressCount)},
                   sum(case when f.status = {(int)SyncStatus.Processing} or f.status = {(int)SyncStatus.Completing} then f.size else 0 end) as {nameof(TransferStatsValue.InProgressBytes)},
                   sum(case when f.status = {(int)SyncStatus.Waiting} then 1 else 0 end) as {nameof(TransferStatsValue.QueuedCount)},
                   sum(case when f.status = {(int)SyncStatus.Waiting} then f.size else 0 end) as {nameof(TransferStatsValue.QueuedBytes)},
                   sum(case when f.status = {(int)SyncStatus.Errored} then 1 else 0 end) as {nameof(TransferStatsValue.FailedCount)},
                   sum(case when f.status = {(int)SyncStatus.Errored} then f.size else 0 end) as {nameof(TransferStatsValue.FailedBytes)},
                   sum(case when f.status = {(int)SyncStatus.Synced} then 1 else 0 end) as {nameof(TransferStatsValue.CompletedCount)},
                   sum(case when f.status = {(int)SyncStatus.Synced} then f.size else 0 end) as {nameof(TransferStatsValue.CompletedBytes)},
                   sum(case when f.status = {(int)SyncStatus.Suspended} then 1 else 0 end) as {nameof(TransferStatsValue.SuspendedCount)},
                   sum(case when f.status = {(int)SyncStatus.Suspended} then f.size else 0 end) as {nameof(TransferStatsValue.SuspendedBytes)} from files f where f.root <> 1";

            var result = Read(
                conn => conn.Query<TransferStatsValue>(
                    query)
                    .Single());

            return result;
        }

        /// <summary>
        /// Get the number of errored items.
        /// </summary>
        /// <returns>Number of items in errored state.</returns>
        public int GetErroredCount()
        {
            return Read(conn => GetErroredCount(conn));
        }

        /// <summary>
        /// Counts non-root rows through the shared WHERE builder, with the Errored filter and the
        /// retriable-errors option.
        /// </summary>
        private int GetErroredCount(SQLiteConnection conn)
        {
            var alias = "f";
            var countOfRemainingQuery = $"select count(*) from files {alias}";
            var argsList = new List<object>();

            var whereClause = BuildWhereClause(out var whereParams,
                alias,
                filter: SyncStatus.Errored,
                includeRetriableErrors: true);

            if (whereParams != null && whereParams.Count > 0)
            {
                argsList.AddRange(whereParams);
            }

            var sql = countOfRemainingQuery + whereClause;

            var results = conn.ExecuteScalar<int>(sql, argsList.ToArray());
            return results;
        }

        /// <summary>
        /// Gets the number of both completed items and completed bytes
        /// </summary>
        /// <returns>
        /// An immutable class containing both the number of
        /// completed items followed by the number of bytes
        /// </returns>
        private TransferCompletedStats GetTransferCompletedStats(SQLiteConnection conn)
        {
            // Counts only files (not folders) whose status is Synced or higher, with total()
            // giving 0 bytes when nothing matches.
            var aggregation =
             "select count(*) as 'TransferCompletedCount', total(size) as 'TransferCompletedBytes' from files where status >= ? and target_type = ?";

            var results = conn.Query<TransferCompletedStats>(aggregation, SyncStatus.Synced, TargetType.File).Single();
            return results;
        }

        public TransferRemainingStats GetTransferRemainingStats()
        {
            // An absent result is turned into an exception rather than passed on as null.
            return Read(GetTransferRemainingStats) ?? throw new InvalidOperationException("GetTransferRemainingStats: Read from db returned null");
        }

        /// <summary>
        /// Gets the number of files sent by the backend for reupdate that have not finished transferring.
        /// </summary>
        /// <returns>The number of reupdate files remaining</returns>
        public int GetReuploadRemaining()
        {
            // Counts rows flagged for reupdate whose status is still below the finalized
            // threshold.
            var query =
                "select count(*) from files" +
                " where retry_reason = ?" +
                " and status < ?";

            var results = Read((conn) => conn.ExecuteScalar<int>(query, RetryReason.Reupdate, FinalizedTransferStatusStartValue));
            return results;
        }

        /// <summary>
        /// Gets the number of both remaining items and remaining bytes
        /// </summary>
        /// <returns>
        /// An immutable class containing both the number of
        /// remaining items followed by the number of bytes
        /// </returns>
        private TransferRemainingStats GetTransferRemainingStats(SQLiteConnection conn)
        {
            // SUM() will return null if there's nothing to sum - in which you cant' convert to int, instead of SUM use
            // TOTAL() which returns 0.
            var aggregation =
                "select count(*) as 'TransferRemainingCount', total(size) as 'TransferRemainingBytes' from files where status < ?";

            // Everything below Synced counts as remaining, with folders included.
            var results = conn.Query<TransferRemainingStats>(aggregation, SyncStatus.Synced).Single();
            return results;
        }

        /// <summary>
        /// Starts from where 1=1, so each filter can simply append and. Enum filters are expanded
        /// into ORs of inlined integers. Only retriableBefore is bound as a parameter.
        /// </summary>
        private static string BuildWhereClause(
            out List<object> whereClauseParams,
            string tableAlias,
            DateTimeOffset? retriableBefore = null,
            SyncStatus? filter = null,
            TargetType? targetType = null,
            SyncTransferType? transferType = null,
            bool includeRoot = false,
            bool includeRetriableErrors = false)
        {
            // includeRetriableErrors only makes sense when Errored is part of the filter.
            // Otherwise the mismatch is reported, but the clause is still built.
            if (includeRetriableErrors)
            {
                if (!(filter?.HasFlag(SyncStatus.Errored) ?? false))
                {
                    Assume.ShouldNotHappen("Should only pass true to includeRetriableErrors if the TransferStatus filter includes Errored items");
                }
            }

            whereClauseParams = new List<object>();
            string whereClause = @" where 1=1";

            if (retriableBefore != null)
            {
                // Rows never scheduled (next_retry null) always qualify, as do rows whose retry
                // time has passed.
                whereClause += $@" and ({tableAlias}.next_retry is null or {tableAlias}.next_retry <= ?)";
                whereClauseParams.Add(retriableBefore.Value);
            }

            if (filter != null)
            {
                // Each SyncStatus value that IsFlagSet reports for the filter becomes one
                // equality. For example, Waiting|Errored gives (f.status = Waiting or f.status =
                // Errored) with their integer values.
                var or = Enum.GetValues(typeof(SyncStatus))
                    .Cast<SyncStatus>()
                    .Where(s => filter.Value.IsFlagSet(s)).Cast<int>()
                    .Select(s => $"{tableAlias}.status = {s}").ToList();

                whereClause += " and (" + string.Join(" or ", or);
                
                if (includeRetriableErrors)
                {
                    // Adds Errored rows whose error code is not one of the three listed codes.
                    whereClause += $" or ({tableAlias}.status = {(int)SyncStatus.Errored} and {tableAlias}.error_code not in ({(int)TransferError.AuthenticationError}, {(int)TransferError.BadRequest}, {(int)TransferError.PreUploadCheckFailed}))";
                }

                whereClause += ")";
            }

            if (targetType != null)
            {
                var or = Enum.GetValues(typeof(TargetType))
                    .Cast<TargetType>()
                    .Where(s => targetType.Value.IsFlagSet(s)).Cast<int>()
                    .Select(s => $"{tableAlias}.target_type = {s}").ToList();

                whereClause += " and (" + string.Join(" or ", or) + ")";
            }

            if (transferType != null)
            {
                var or = Enum.GetValues(typeof(SyncTransferType))
                    .Cast<SyncTransferType>()
                    .Where(s => transferType.Value.IsFlagSet(s)).Cast<int>()
                    .Select(s => $"{tableAlias}.transfer_type = {s}").ToList();

                whereClause += " and (" + string.Join(" or ", or) + ")";
            }

            if (!includeRoot)
            {
                // The root row is excluded by default.
                whereClause += $" and {tableAlias}.root = 0";
            }

            return whereClause;
        }

        /// <summary>
        /// Unsaved records are inserted. If that did not write one row, an update by key is tried.
        /// If no row was updated (the row is gone), the record is inserted again with its existing
        /// id.
        /// </summary>
        private static bool UpdateOrInsertFileRecord(SQLiteConnection conn, FilesSyncRecord record)
        {
            bool completed = false;
            try
            {
                if (record.Id == 0)
                {
                    completed = conn.Insert(record) == 1;
                }
                if (!completed)
                {
                    completed = conn.Update(record) == 1;
                }
                if (!completed)
                {
                    completed = conn.Insert(record) == 1;
                }
            }
            catch (SQLiteException ex) when (ex.Result == SQLite3.Result.Constraint)
            {
                App.Logger.Error(ex, $"Failed to save record = [{record}] due to {ex.Message}");

                var uniqueViolation = UniqueConstraintViolationException.FromConstraintError(ex, conn.GetMapping<FilesSyncRecord>());
                if (uniqueViolation != null)
                {
                    App.AddHealthMetric(
                        HealthMetrics.UniqueConstraintViolation.Encountered,
                        1,
                        ex.Message,
                        LogEventLevel.Information);
                    throw uniqueViolation;
                }
            }

            return completed;
        }

        /// <summary>
        /// Stored in the settings table. Null means no root has been assigned.
        /// </summary>
        public string SyncRootNodeId
        {
            get
            {
                return GetSetting<string>(null, nameof(SyncRootNodeId));
            }
            set
            {
                SaveSetting(value, nameof(SyncRootNodeId));
            }
        }

        /// <summary>
        /// Reads the setting, then looks the node up in this database's nodes table. Returns null
        /// if either is missing.
        /// </summary>
        public Node SyncRoot
        {
            get
            {
                if (SyncRootNodeId != null)
                {
                    return GetNodeByNodeId(SyncRootNodeId);
                }
                return null;
            }
        }

        [CanBeNull]
        public Node GetNodeByNodeId([NotNull] string nodeId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            var node = Read(conn => conn.Table<Node>().Where(x => x.NodeId == nodeId).FirstOrDefault());
            return node;
        }

        [CanBeNull]
        public Node GetParentFolder([NotNull] string childNodeId)
        {
            if (childNodeId == null)
            {
                throw new ArgumentNullException(nameof(childNodeId));
            }

            // Returns the first parent that is an available folder. Trashed or non-folder parents
            // are ignored.
            var cmdQuery = @"select parent_record.* from node_parents np
                            inner join nodes parent_record on parent_record.id = np.node_parent_id
                            where np.node_id = ?
                            AND parent_record.status = 'AVAILABLE'
                            AND parent_record.kind = 'FOLDER'
                            limit 1";

            var parents = Read(conn => conn.Query<Node>(cmdQuery, childNodeId));
            var parent = parents.FirstOrDefault();
            return parent;
        }

        /// <summary>
        /// Children linked through node_parents. Status must not be null, and the status and kind
        /// filters are added only when they contain text.
        /// </summary>
        public List<Node> GetChildNodes([NotNull] string nodeId, string kind = null, [NotNull] string status = "AVAILABLE")
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }
            if (status == null)
            {
                throw new ArgumentNullException(nameof(status));
            }

            var cmdQuery = new StringBuilder(@"select n.* from node_parents np
                inner join nodes n on np.node_id = n.id
                where np.node_parent_id = ?");
            var cmdParameters = new List<object>(new[] { nodeId });

            if (!string.IsNullOrEmpty(status))
            {
                cmdQuery.Append(" and n.status = ?");
                cmdParameters.Add(status);
            }

            if (!string.IsNullOrEmpty(kind))
            {
                cmdQuery.Append(" and n.kind = ?");
                cmdParameters.Add(kind);
            }

            var children = Read(conn => conn.Query<Node>(cmdQuery.ToString(), cmdParameters.ToArray()));
            return children;
        }

        public int GetDescendantNodeIdCount([NotNull] string nodeId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            // Recursive walk from the node's own links down through node_parents, excluding the
            // node itself. Parent links are counted, so a descendant reached through two parents
            // counts twice.
            var fetchDescendantNodesRecursiveQuery = @"with recursive parent_records(node_id, node_parent_id) as
				            (select node_id, node_parent_id
					        from node_parents
					        where node_id = ?
					        union all
					        select n.node_id, n.node_parent_id
					        from node_parents n
					        inner join parent_records on parent_records.node_id = n.node_parent_id) 
                        select count(node_id) from parent_records where node_id <> ?";

            return Read(conn => conn.ExecuteScalar<int>(fetchDescendantNodesRecursiveQuery, nodeId, nodeId));
        }

        public bool SaveNode([NotNull] Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return SaveNode(new[] { node });
        }

        /// <summary>
        /// An empty list succeeds without opening a transaction. Otherwise the loop stops at the
        /// first node that fails and returns false.
        /// </summary>
        public bool SaveNode([NotNull] IList<Node> nodes)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            if (nodes.Count <= 0)
            {
                return true;
            }

            return TransactionWrite(conn =>
            {
                for (int count = nodes.Count, i = 0; i < count; i++)
                {
                    var node = nodes[i];
                    var saved = InternalSaveNode(conn, node);
                    if (!saved)
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// A node with parents has its links replaced, then the node row is upserted. Success needs
        /// one row per link plus one. For example, 2 parents must give 3. A node without parents
        /// keeps whatever links it already had.
        /// </summary>
        private bool InternalSaveNode(SQLiteConnection conn, Node node)
        {
            var rowsChanged = 0;
            var parentRecords = node.Parents
                .Select(p => new NodeParentRecord { NodeId = node.NodeId, ParentNodeId = p })
                .ToList();

            if (parentRecords.Count > 0)
            {
                conn.Execute("DELETE FROM node_parents WHERE node_id = ?", node.NodeId);
                rowsChanged += conn.InsertAll(parentRecords, false);
            }

            rowsChanged += conn.InsertOrReplace(node);
            return rowsChanged == 1 + parentRecords.Count;
        }

        public bool DeleteNode([NotNull] Node node, bool deleteChildren = true)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            return TransactionWrite(conn => InternalDeleteNodeByNodeId(conn, node.NodeId, deleteChildren));
        }

        /// <summary>
        /// Descendant node rows are deleted first and their links second, because the descendant
        /// query reads node_parents. Removing links first would leave the node rows unreachable.
        /// The node's own links and row follow, each verified by a count.
        /// </summary>
        private static bool InternalDeleteNodeByNodeId(SQLiteConnection conn, string nodeId, bool deleteChildren = true)
        {
            var result = true;

            if (deleteChildren)
            {
                var descendantsQuery = @"with recursive parent_records(node_id, node_parent_id) as (
select node_id, node_parent_id from node_parents where node_id = ?
union all select n.node_id, n.node_parent_id
from node_parents n inner join parent_records on parent_records.node_id = n.node_parent_id) 
select node_id from parent_records where node_id != ?";

                conn.Execute("delete from nodes where id in (" + descendantsQuery + ");", nodeId, nodeId);
                result = conn.ExecuteScalar<int>("select count(*) from nodes where id in (" + descendantsQuery + ");", nodeId, nodeId) == 0;

                if (result)
                {
                    conn.Execute("delete from node_parents where node_id in (" + descendantsQuery + ");", nodeId, nodeId);
                    result = conn.ExecuteScalar<int>("select count(*) from node_parents where node_id in (" + descendantsQuery + ");", nodeId, nodeId) == 0;
                }
            }

            if (result)
            {
                conn.Execute("delete from node_parents where node_id = ?", nodeId);
                result = conn.ExecuteScalar<int>("select count(*) from node_parents where node_id = ?", nodeId) == 0;
            }

            if (result)
            {
                conn.Execute("delete from nodes where id = ?", nodeId);
                result = conn.ExecuteScalar<int>("select count(*) from nodes where id = ?", nodeId) == 0;
            }

            return result;
        }

        /// <summary>
        /// Saves the new node. If its id differs from the old one, the old node and its whole
        /// subtree are removed. Exceptions are logged, not thrown, and the result is whether the
        /// new node saved.
        /// </summary>
        public bool UpdateNode([CanBeNull] Node oldNode, [NotNull] Node newNode)
        {
            if (newNode == null)
            {
                throw new ArgumentNullException(nameof(newNode));
            }

            return Write(conn =>
            {
                var saved = false;
                try
                {
                    saved = InternalSaveNode(conn, newNode);
                    if (oldNode != null && oldNode.NodeId != newNode.NodeId)
                    {
                        InternalDeleteNodeByNodeId(conn, oldNode.NodeId);
                    }
                }
                catch (Exception ex)
                {
                    App.Logger.Error(ex, saved ? "Failed to clean-up old node" : "Failed to save new node");
                }
                return saved;
            });
        }
    }
}
