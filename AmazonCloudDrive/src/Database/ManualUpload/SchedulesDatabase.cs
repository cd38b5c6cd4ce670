/*
 * Stores backup schedules and settings in a per-customer SQLite file and upgrades its schema step
 * by step from any older version. The constructor resolves the file path, creates the parent
 * folder and then calls Init. Init is expected to drive MigrateDatabase and
 * EnsureSchemaMatchesAfterMigration. Every public method wraps its SQL in the base Read, Write or
 * TransactionWrite helpers, which receive the connection lambda, the value 10 and the method name.
 * GetAllDrives folds the schedule rows into one DriveInfo per drive identifier.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    /// <summary>
    /// ManualUploadDb provides SQLite based storage for storing and fetching information that is related to
    /// manually uploaded photos and videos. Use this instead of the OldSchedulesDb class.
    /// </summary>
    public class SchedulesDatabase : BaseDatabase, ISchedulesDatabase
    {
        /// <summary>
        /// Passed to GetCustomerDatabaseFileName, so each customer gets a separate file derived
        /// from this base name.
        /// </summary>
        private const string DatabaseName = "schedules.db";
        /// <summary>
        /// Used only by the version 2 migration, to look up drive details for each existing
        /// schedule path.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        public SchedulesDatabase(IAppInfo appInfo, ICustomerInfo customerInfo, IFileSystem fileSystem, string databasePath = null)
        {
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (customerInfo == null) throw new ArgumentNullException(nameof(customerInfo));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));

            _fileSystem = fileSystem;
            // A null, empty or whitespace databasePath selects the default per-customer file under
            // the app's database storage folder.
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customerInfo.GetCustomerDatabaseFileName(DatabaseName));
            }

            // Create folder if necessary
            if (databasePath != InMemoryDatabase)
            {
                // The in-memory path has no folder on disk, so it is skipped. Any other path gets
                // its parent directory created before SQLite opens the file with the Create flag.
                Directory.GetParent(databasePath).Create();
            }

            base.Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        /// <summary>
        /// Raising this number requires a new case in MigrateDatabase that returns it;
        /// EnsureSchemaMatchesAfterMigration then checks the record types against the result.
        /// </summary>
        protected override int LatestDatabaseVersion => 5;

        /// <summary>
        /// Each case runs one step through migrate. The lambda returns the schema version the step
        /// leaves behind, so an upgrade from 1 goes 1→2, 2→3, 3→4, 4→5, one step per call.
        /// </summary>
        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
            switch(fromVersion)
            {
                case 0:
                    migrate(conn =>
                    {
                        // A fresh database gets both tables created straight from the current
                        // record types. It therefore jumps directly to LatestDatabaseVersion and
                        // skips the alter-table steps below.
                        conn.CreateTable<SettingRecord>();
                        conn.CreateTable<ScheduleRecord>();
                        return LatestDatabaseVersion;
                    });
                    break;
                case 1:
                    migrate(conn =>
                    {
                        // The default of 0 fills the new column for every existing row, so old
                        // rows read back as never deep-scanned.
                        conn.Execute("alter table schedules add column last_deep_scan_time bigint default 0");
                        return 2;
                    });
                    break;
                case 2:
                    migrate(conn =>
                        {
                            // The new column starts out null for all rows, so the loop below fills
                            // it row by row.
                            conn.Execute("alter table schedules add column drive_name varchar");

                            var schedules = conn.Table<ScheduleRecord>().ToList();
                            foreach (var schedule in schedules)
                            {
                                // Older freckle version does not have drive name in backup database
                                // the drivename is derived from folder in external drive or the last component of path.
                                var driveDetails = _fileSystem.GetDriveDetails(schedule.LocalPath);
                                // The mounted drive's display name is used only when the path
                                // resolves to drive details whose identifier matches the one
                                // stored on the schedule. Otherwise the name falls back to the
                                // path's last component.
                                if (driveDetails != null && driveDetails.ExternalDriveIdentifier == schedule.DriveIdentifier)
                                {
                                    schedule.DriveName = driveDetails.DisplayName;
                                }
                                else
                                {
                                    schedule.DriveName = schedule.LocalPath.GetFileName();
                                }

                                // Each row is written with a direct SQL update keyed by id, rather
                                // than an Update of the whole record object.
                                conn.Execute("update schedules set drive_name = ? where id = ?", new object[] {schedule.DriveName, schedule.ScheduleId});
                            }

                            return 3;
                        });
                    break;
                case 3:
                    migrate(conn =>
                        {
                            // Existing rows get conflict resolution value 0 from the column
                            // default.
                            conn.Execute("alter table schedules add column conflict_resolution integer default 0");
                            return 4;
                        });
                    break;
                
                case 4:
                    migrate(conn =>
                    {
                        conn.Execute("alter table schedules add column last_enumeration_time bigint default 0");
                        // The column was just added with default 0, so this copies last_scan_time
                        // into it for every existing row.
                        conn.Execute("update schedules set last_enumeration_time = last_scan_time where last_enumeration_time = 0");
                        return 5;
                    });
                    break;
            }
        }

        /// <summary>
        /// Runs after migration and compares the columns of both tables with the ScheduleRecord and
        /// SettingRecord mappings.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            EnsureColumnsMatch<ScheduleRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }

        /// <summary>
        /// updateRecord picks UPDATE by primary key or INSERT. The result is true only when exactly
        /// one row was affected, so updating a missing row returns false.
        /// </summary>
        public bool SaveScheduleRecord(IScheduleRecord record, bool updateRecord)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            var saveResult = Write(conn =>
            {
                var result = false;
                if (updateRecord)
                {
                    result = conn.Update(record) == 1;
                }
                else
                {
                    result = conn.Insert(record) == 1;
                }

                return result;
            }, 10, nameof(SaveScheduleRecord));

            return saveResult;
        }

        public void UpdateExternalDrivePath(string scheduleId, string oldSchedulePath, string newSchedulePath)
        {
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));
            if (oldSchedulePath == null) throw new ArgumentNullException(nameof(oldSchedulePath));
            if (newSchedulePath == null) throw new ArgumentNullException(nameof(newSchedulePath));

            // Only local_path of the row with this id changes; oldSchedulePath is checked for null
            // but does not take part in the statement.
            TransactionWrite(conn =>
            {
                // Update the schedule record path for schedule path.
                conn.Execute("update schedules set local_path = ? where id = ?;", newSchedulePath, scheduleId);

                return true;
            }, 10, nameof(UpdateExternalDrivePath));
        }

        public void UpdateExternalDriveDetails(string oldExternalDriveId, DriveDetails driveDetails)
        {
            if (oldExternalDriveId == null) throw new ArgumentNullException(nameof(oldExternalDriveId));
            if (driveDetails == null) throw new ArgumentNullException(nameof(driveDetails));

            TransactionWrite(conn =>
            {
                // Every schedule row tagged with the old drive identifier is retagged and renamed
                // in one statement. If none match, nothing changes and the lambda still returns
                // true.
                conn.Execute("update schedules set drive_identifier = ?, drive_name = ? where drive_identifier = ?;", 
                    driveDetails.ExternalDriveIdentifier, driveDetails.DisplayName, oldExternalDriveId);

                return true;
            }, 10, nameof(UpdateExternalDriveDetails));
        }

        public void AddExternalDriveDetails(System.Collections.Generic.IEnumerable<IScheduleRecord> schedules, DriveDetails driveDetails)
        {
            if (schedules == null) throw new ArgumentNullException(nameof(schedules));
            if (driveDetails == null) throw new ArgumentNullException(nameof(driveDetails));

            TransactionWrite(conn =>
            {
                var ids = schedules.Select(x => x.ScheduleId).ToList();
                // An empty schedule list returns true without running any statement.
                if (ids.Count == 0)
                {
                    return true;
                }

                // One placeholder is made per id. With three ids the statement ends in "in
                // (?,?,?)" and the arguments are [ExternalDriveIdentifier, DisplayName, id1, id2,
                // id3], in the same order as the placeholders.
                var placeholders = string.Join(",", ids.Select(x => "?"));
                var arguments = new System.Collections.Generic.List<object> { driveDetails.ExternalDriveIdentifier, driveDetails.DisplayName };
                arguments.AddRange(ids);
                conn.Execute("update schedules set drive_identifier = ?, drive_name = ? where id in (" + placeholders + ");", 
                    arguments.ToArray());

                return true;
            }, 10, nameof(AddExternalDriveDetails));
        }

        public bool DeleteScheduleRecord(IScheduleRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            var result = TransactionWrite(conn =>
            {
                // True only when exactly one row was deleted. An unknown id deletes nothing and
                // returns false.
                var rows = conn.Execute("delete from schedules where id = ?", record.ScheduleId);

                return rows == 1;
            }, 10, nameof(DeleteScheduleRecord));

            return result;
        }

        public System.Collections.Generic.IEnumerable<IScheduleRecord> GetAllSchedules()
        {
            // Returns the table query object itself rather than a materialized list.
            var scheduleResults = Read(conn => conn.Table<ScheduleRecord>(), 10, nameof(GetAllSchedules));
            return scheduleResults ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.IScheduleRecord> Amazon.CloudDrive.Database.ManualUpload.SchedulesDatabase::GetAllSchedules()' is null.");
        }

        [CanBeNull]
        public IScheduleRecord Find(string scheduleId)
        {
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));
            // sqlite-net's Find returns null when no row has this primary key, which is why the
            // method is marked CanBeNull.
            return Read(conn => conn.Find<ScheduleRecord>(scheduleId), 10, nameof(Find));
        }

        public bool UpdateSchedulePauseState(IScheduleRecord record, bool toPause)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            var result = Write(conn =>
            {
                // Any positive row count counts as success, so an unknown id returns false.
                var rowsAffected = conn.Execute("update schedules set paused = ? where id = ?", toPause, record.ScheduleId);
                return rowsAffected > 0;
            }, 10, nameof(UpdateSchedulePauseState));

            return result;
        }

        public bool UpdateSchedulesPauseState(bool toPause)
        {
            // Changes the paused flag on every row. It returns false only when the table is empty.
            return Write(conn => conn.Execute("update schedules set paused = ?", toPause) > 0, 
                10, nameof(UpdateSchedulesPauseState));
        }

        public System.Collections.Generic.IEnumerable<ScheduleRecord> SchedulesInDrive([CanBeNull] string driveIdentifier)
        {
            return Read(conn => conn.Table<ScheduleRecord>().Where(s => s.DriveIdentifier == driveIdentifier).ToList(), 
                10, nameof(SchedulesInDrive)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.ScheduleRecord> Amazon.CloudDrive.Database.ManualUpload.SchedulesDatabase::SchedulesInDrive(System.String)' is null.");
        }

        public System.Collections.Generic.IEnumerable<DriveInfo> GetAllDrives()
        {
            // One row per distinct drive_identifier; all schedules with a null identifier form a
            // single group. created_date is the earliest in the group. Because of MIN, SQLite
            // takes drive_name and local_path from that earliest row. is_connected is true for any
            // error_code other than 3.
            var detailResult = Read(conn => conn.Query<DriveInfo>(@"
                SELECT drive_identifier, drive_name, MIN(created_date) AS created_date, error_code != 3 AS is_connected, local_path
                FROM schedules
                GROUP BY drive_identifier
            "), 10, nameof(GetAllDrives));

            return detailResult ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.DriveInfo> Amazon.CloudDrive.Database.ManualUpload.SchedulesDatabase::GetAllDrives()' is null.");
        }

        public void DeleteAll()
        {
            // The two tables are cleared in two separate Write calls, schedules first and then
            // settings.
            Write(conn => conn.DeleteAll<ScheduleRecord>(), 10, nameof(DeleteAll));
            Write(conn => conn.DeleteAll<SettingRecord>(), 10, nameof(DeleteAll));
        }
    }

    /// <summary>
    /// Receives the GetAllDrives query rows. The Column names match that query's column aliases.
    /// </summary>
    public struct DriveInfo
    {
        [Column("drive_identifier")]
        public string DriveIdentifier { get; set; }

        [Column("drive_name")]
        public string DriveName { get; set; }

        [Column("created_date")]
        public DateTimeOffset CreatedDate { get; set; }

        [Column("is_connected")]
        public bool IsConnected { get; set; }

        [Column("local_path")]
        public string LocalPath { get; set; }
    }
}
