using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SQLite;

namespace Amazon.CloudDrive.Database
{
    /// <summary>
    /// One SQLite file behind one connection. Every access runs under the database's write lock, and
    /// a busy or locked database is retried before the failure is wrapped in
    /// DatabaseRetryFailedException. The schema version is kept in the settings table and raised one
    /// MigrateDatabase step at a time up to LatestDatabaseVersion.
    /// </summary>
    public abstract class BaseDatabase
    {
        public const string InMemoryDatabase = ":memory:";

        private const int DefaultRetries = 5;
        private const string DatabaseVersionSetting = "DatabaseVersion";
        private static readonly TimeSpan DefaultWriteLockTimeout = TimeSpan.FromSeconds(600);
        private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(100);

        private readonly object _writeLock = new object();
        private SQLiteConnection _connection;
        private IAppInfo _appInfo;
        private SQLiteOpenFlags _openFlags;

        // The [TableMapper] types (Node, UploadRecord, FilesSyncRecord, ...) are mapped by their mappers on every connection.
        static BaseDatabase() => TableMappers.Register(typeof(BaseDatabase).Assembly);

        public string DatabasePath { get; private set; }

        protected abstract int LatestDatabaseVersion { get; }

        protected abstract void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate);

        protected abstract void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn);

        protected void Init(string databasePath, IAppInfo appInfo, SQLiteOpenFlags openFlags)
        {
            DatabasePath = databasePath;
            _appInfo = appInfo;
            _openFlags = openFlags;
            _connection = new SQLiteConnection(databasePath, openFlags | SQLiteOpenFlags.FullMutex);
            _connection.BusyTimeout = TimeSpan.FromSeconds(5);

            lock (_writeLock)
            {
                var version = _connection.GetTableInfo("settings").Count == 0
                    ? 0
                    : GetSetting(0, DatabaseVersionSetting);
                while (version < LatestDatabaseVersion)
                {
                    var from = version;
                    MigrateDatabase(from, step => _connection.RunInTransaction(() =>
                    {
                        version = step(_connection);
                        _connection.InsertOrReplace(new SettingRecord { Name = DatabaseVersionSetting, Type = typeof(int).FullName, Value = JsonConvert.SerializeObject(version) });
                    }));
                    if (version <= from)
                        throw new InvalidOperationException($"{GetType().Name}: no migration from version {from}");
                }

                EnsureSchemaMatchesAfterMigration(_connection);
            }
        }

        public IDisposable GetWriteConnectionLock(string reason, TimeSpan? timeout = null)
        {
            if (!Monitor.TryEnter(_writeLock, timeout ?? DefaultWriteLockTimeout))
                throw new DatabaseWriteLockTimeoutException($"{GetType().Name}: write lock not acquired in time for {reason}");

            return new WriteLockRelease(_writeLock);
        }

        [CanBeNull]
        public T Read<T>(Func<SQLiteConnection, T> func, int retries = DefaultRetries, string name = null,
            string commentForTesting = null, [CallerMemberName] string caller = null)
        {
            return Run(func, retries, name ?? caller);
        }

        [CanBeNull]
        public T Write<T>(Func<SQLiteConnection, T> func, int retries = DefaultRetries, string name = null,
            string commentForTesting = null, [CallerMemberName] string caller = null)
        {
            return Run(func, retries, name ?? caller);
        }

        [CanBeNull]
        public T TransactionWrite<T>(Func<SQLiteConnection, T> func, int retries = DefaultRetries, string name = null,
            string commentForTesting = null, [CallerMemberName] string caller = null)
        {
            return Run(conn =>
            {
                var result = default(T);
                conn.RunInTransaction(() => result = func(conn));
                return result;
            }, retries, name ?? caller);
        }

        private T Run<T>(Func<SQLiteConnection, T> func, int retries, string name)
        {
            using (GetWriteConnectionLock(name))
            {
                return WithRetries(() => func(_connection), retries);
            }
        }

        private static T WithRetries<T>(Func<T> func, int retries)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return func();
                }
                catch (SQLiteException e) when (e.Result == SQLite3.Result.Busy || e.Result == SQLite3.Result.Locked)
                {
                    if (attempt >= retries)
                        throw new DatabaseRetryFailedException($"Database still busy after {retries} retries", e);
                    Thread.Sleep(RetryDelay);
                }
            }
        }

        /// <summary>
        /// Stores the value as JSON in the settings table under the calling member's name.
        /// </summary>
        protected void SaveSetting<T>([CanBeNull] T value, [CallerMemberName] string name = null)
        {
            var record = new SettingRecord { Name = name, Type = typeof(T).FullName, Value = JsonConvert.SerializeObject(value) };
            Write(conn => conn.InsertOrReplace(record), name: nameof(SaveSetting));
        }

        [CanBeNull]
        protected T GetSetting<T>([CanBeNull] T defaultValue = default, [CallerMemberName] string name = null)
        {
            var record = Read(conn => conn.Find<SettingRecord>(name), name: nameof(GetSetting));
            return record?.Value == null ? defaultValue : JsonConvert.DeserializeObject<T>(record.Value);
        }

        public void Analyze()
        {
            Write(conn => conn.Execute("analyze"), name: nameof(Analyze));
        }

        /// <summary>
        /// Fails when a column the mapping of T names is missing from its table, so a mapped
        /// property added without a migration is found at start.
        /// </summary>
        public static void EnsureColumnsMatch<T>(SQLiteConnection conn)
        {
            var mapping = conn.GetMapping<T>();
            var existing = new HashSet<string>(conn.GetTableInfo(mapping.TableName).Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
            var missing = mapping.Columns.Select(c => c.Name).Where(c => !existing.Contains(c)).ToList();
            if (missing.Count > 0)
                throw new InvalidOperationException($"Table {mapping.TableName} lacks the columns {string.Join(", ", missing)} of {typeof(T).Name}");
        }

        /// <summary>
        /// Doubles single quotes, for a value placed between quotes in SQL text.
        /// </summary>
        public static string EscapeString(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Runs func on a fresh connection where the database is attached under alias.
        /// </summary>
        public static T Attach<T>(BaseDatabase db, string alias, Func<SQLiteConnection, T> func,
            int retries = DefaultRetries, string name = null)
        {
            using (db.GetWriteConnectionLock(name ?? nameof(Attach)))
            {
                return WithAttached(new[] { (db, alias) }, func, retries);
            }
        }

        /// <summary>
        /// Runs func on a fresh connection where both databases are attached under their aliases, so
        /// one statement can join across them.
        /// </summary>
        public static T Attach<T>(BaseDatabase first, BaseDatabase second, string firstAlias, string secondAlias,
            Func<SQLiteConnection, T> func, int retries = DefaultRetries, string name = null)
        {
            using (first.GetWriteConnectionLock(name ?? nameof(Attach)))
            using (second.GetWriteConnectionLock(name ?? nameof(Attach)))
            {
                return WithAttached(new[] { (first, firstAlias), (second, secondAlias) }, func, retries);
            }
        }

        private static T WithAttached<T>((BaseDatabase Db, string Alias)[] databases, Func<SQLiteConnection, T> func, int retries)
        {
            return WithRetries(() =>
            {
                using var conn = new SQLiteConnection(InMemoryDatabase);
                conn.BusyTimeout = TimeSpan.FromSeconds(5);
                foreach (var (db, alias) in databases)
                    conn.Execute($"attach database ? as {alias}", db.DatabasePath);
                return func(conn);
            }, retries);
        }

        /// <summary>
        /// Closes the database, deletes its file with the journal files beside it, and opens it
        /// again empty at the latest version: the instance stays in use by whoever holds it.
        /// </summary>
        public static void DeleteDatabase(BaseDatabase db)
        {
            lock (db._writeLock)
            {
                db._connection?.Close();
                db._connection = null;
                if (db.DatabasePath != InMemoryDatabase)
                {
                    foreach (var suffix in new[] { "", "-journal", "-wal", "-shm" })
                        File.Delete(db.DatabasePath + suffix);
                }

                db.Init(db.DatabasePath, db._appInfo, db._openFlags);
            }
        }

        private sealed class WriteLockRelease : IDisposable
        {
            private object _lock;

            public WriteLockRelease(object writeLock)
            {
                _lock = writeLock;
            }

            public void Dispose()
            {
                var l = Interlocked.Exchange(ref _lock, null);
                if (l != null)
                    Monitor.Exit(l);
            }
        }
    }
}
