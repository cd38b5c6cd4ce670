/*
 * Stores app telemetry in a local SQLite file through the BaseDatabase helpers. Health metrics go
 * to the pmet table as one row per counter, and business events go to cd_client_events as one row
 * each. Callers add rows with AddHealthMetric and AddBusinessMetric and read them back in full
 * with the two GetAll methods. The constructor resolves the file path and opens it with Init.
 * MigrateDatabase and EnsureSchemaMatchesAfterMigration are the overrides through which the base
 * class builds and checks the schema, which also includes the settings table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Diagnostics;
using JetBrains.Annotations;
using SQLite;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.Database.Metrics;

public class MetricsDatabase : BaseDatabase, IMetricsDatabase
{
    /// <summary>
    /// Default file name, joined to the app's database storage folder when no path is given.
    /// </summary>
    private const string MetricsDatabaseName = "app-metrics.db";

    public MetricsDatabase([NotNull] IAppInfo appInfo, string databasePath = null)
    {
        if (appInfo == null)
        {
            throw new ArgumentNullException(nameof(appInfo), "[NullGuard] appInfo is null.");
        }

        // Null, empty and whitespace-only paths all fall back to the storage folder joined with
        // app-metrics.db.
        if (string.IsNullOrWhiteSpace(databasePath))
        {
            databasePath = Path.Combine(appInfo.DatabaseStoragePath, MetricsDatabaseName);
        }

        // The in-memory marker names no file, so there is no folder to create. For a real path the
        // parent folder is created first, so that SQLite can create the file under the Create
        // flag. Creating a folder that already exists is not an error.
        if (databasePath != InMemoryDatabase)
        {
            Directory.GetParent(databasePath).Create();
        }

        Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
    }

    public IReadOnlyCollection<HealthMetricRecord> GetAllHealthMetrics()
    {
        return Read(conn =>
        {
            // Taking the name from the mapping keeps the query on the table named by the Table
            // attribute, pmet, instead of a hard-coded string.
            var metricTable = conn.GetMapping<HealthMetricRecord>();

            var readAll = conn.Query<HealthMetricRecord>($"select * from {metricTable.TableName}");

            // The rows are wrapped read-only. A null result from Read is turned into
            // InvalidOperationException below.
            return new ReadOnlyCollection<HealthMetricRecord>(readAll);
        }, name: nameof(GetAllHealthMetrics)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Database.Metrics.HealthMetricRecord> Amazon.CloudDrive.Database.Metrics.MetricsDatabase::GetAllHealthMetrics()' is null.");
    }

    public IReadOnlyCollection<BusinessMetricRecord> GetAllBusinessMetrics()
    {
        return Read(conn =>
        {
            var metricTable = conn.GetMapping<BusinessMetricRecord>();

            var readAll = conn.Query<BusinessMetricRecord>($"select * from {metricTable.TableName}");

            return new ReadOnlyCollection<BusinessMetricRecord>(readAll);
        }, name: nameof(GetAllBusinessMetrics))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Database.Metrics.BusinessMetricRecord> Amazon.CloudDrive.Database.Metrics.MetricsDatabase::GetAllBusinessMetrics()' is null.");
    }

    public void AddHealthMetric(string name, IDictionary<string, long> counters,
        string message = null, Serilog.Events.LogEventLevel level = Serilog.Events.LogEventLevel.Information)
    {
        if (name == null)
        {
            throw new ArgumentNullException(nameof(name), "[NullGuard] name is null.");
        }
        if (counters == null)
        {
            throw new ArgumentNullException(nameof(counters), "[NullGuard] counters is null.");
        }

        // Builds one record per dictionary entry, all sharing the name, the message and the level,
        // which is stored by its enum name such as Information. For counters {sent: 3, failed: 1},
        // two rows are written: Counter sent with Value 3, and Counter failed with Value 1. Each
        // timestamp is read as its record is built. ToList builds every record before the write
        // starts.
        var records = counters.Select(counter => new HealthMetricRecord()
        {
            Timestamp = DateTimeOffset.Now,
            Metric = name,
            Counter = counter.Key,
            Value = counter.Value,
            Message = message,
            Level = level.ToString(),
        }).ToList();

        // The rows of one call go through the base class's transactional write under this method's
        // name.
        TransactionWrite(conn => conn.InsertAll(records), name: nameof(AddHealthMetric));
    }

    public void AddBusinessMetric(IDictionary<BusinessMetricFields, object> fields)
    {
        if (fields == null)
        {
            throw new ArgumentNullException(nameof(fields), "[NullGuard] fields is null.");
        }

        // EventDay is the local date, not UTC, formatted year-month-day, and Region is always NA.
        // No key in the switch below sets either, so callers cannot override them.
        var record = new BusinessMetricRecord
        {
            EventDay = DateTime.Now.ToString("yyyy-MM-dd"),
            Region = "NA",
        };

        // Keys the switch does not list are ignored. A field that is not supplied keeps null, or 0
        // for the long fields. Dictionary keys are unique, so each field is set at most once.
        foreach (var (key, value) in fields)
        {
            switch (key)
            {
                case BusinessMetricFields.CLIENT_ID:
                    record.ClientId = AsString(value);
                    break;
                case BusinessMetricFields.CLIENT_TAG:
                    record.ClientTag = AsString(value);
                    break;
                case BusinessMetricFields.CLIENT_VERSION:
                    record.ClientVersion = AsString(value);
                    break;
                case BusinessMetricFields.CUSTOMER_ID:
                    record.CustomerId = AsString(value);
                    break;
                case BusinessMetricFields.DEVICE_MODEL:
                    record.DeviceModel = AsString(value);
                    break;
                case BusinessMetricFields.DEVICE_PLATFORM:
                    record.DevicePlatform = AsString(value);
                    break;
                case BusinessMetricFields.DEVICE_SERIAL_NUMBER:
                    record.DeviceSerialNumber = AsString(value);
                    break;
                case BusinessMetricFields.DEVICE_VERSION:
                    record.DeviceVersion = AsString(value);
                    break;
                case BusinessMetricFields.END_DATETIME_UTC:
                    record.EndDatetimeUtc = AsString(value);
                    break;
                case BusinessMetricFields.EVENT_COUNT:
                    // Numeric fields go through AsLong, so a value that does not parse is stored
                    // as 0 instead of failing the insert.
                    record.EventCount = AsLong(value);
                    break;
                case BusinessMetricFields.EVENT_NAME:
                    record.EventName = AsString(value);
                    break;
                case BusinessMetricFields.EVENT_TAG:
                    record.EventTag = AsString(value);
                    break;
                case BusinessMetricFields.FILE_DURATION:
                    record.FileDuration = AsLong(value);
                    break;
                case BusinessMetricFields.FILE_EXTENSION:
                    record.FileExtension = AsString(value);
                    break;
                case BusinessMetricFields.FILE_SIZE_BYTES:
                    record.FileSizeBytes = AsLong(value);
                    break;
                case BusinessMetricFields.PAGE_NAME:
                    record.PageName = AsString(value);
                    break;
                case BusinessMetricFields.SESSION_ID:
                    record.SessionId = AsString(value);
                    break;
                case BusinessMetricFields.START_DATETIME_UTC:
                    record.StartDatetimeUtc = AsString(value);
                    break;
                case BusinessMetricFields.STATUS:
                    record.Status = AsString(value);
                    break;
            }
        }

        // Writes a single row, using Write rather than TransactionWrite.
        Write(conn => conn.Insert(record), name: nameof(AddBusinessMetric));
    }

    /// <summary>
    /// Null stays null, which leaves the column empty; any other object is stored as its ToString
    /// text.
    /// </summary>
    private static string AsString(object value)
    {
        return value?.ToString();
    }

    /// <summary>
    /// Converts through the value's text, so boxed ints, boxed longs and numeric strings all work.
    /// For example, "42" gives 42, while 4.5 or "abc" throw FormatException and give 0. Text beyond
    /// the long range raises OverflowException, which is not caught here.
    /// </summary>
    private static long AsLong(object value)
    {
        if (value == null)
        {
            return 0;
        }
        try
        {
            return Convert.ToInt64(value.ToString());
        }
        catch (FormatException)
        {
            return 0;
        }
        catch (InvalidCastException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Only a database at version 0, a new file, runs a step. That step creates all three tables
    /// and reports LatestDatabaseVersion, 1, as the new version. Any other starting version runs no
    /// step.
    /// </summary>
    protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
    {
        if (fromVersion == 0)
        {
            migrate(conn =>
            {
                conn.CreateTable<HealthMetricRecord>();
                conn.CreateTable<BusinessMetricRecord>();
                conn.CreateTable<SettingRecord>();
                return LatestDatabaseVersion;
            });
        }
    }

    /// <summary>
    /// Checks the same three mapped types that the version 0 step creates, so the two lists are
    /// kept in step.
    /// </summary>
    protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
    {
        EnsureColumnsMatch<HealthMetricRecord>(conn);
        EnsureColumnsMatch<BusinessMetricRecord>(conn);
        EnsureColumnsMatch<SettingRecord>(conn);
    }

    /// <summary>
    /// The version number that the version 0 step returns after creating the tables.
    /// </summary>
    protected override int LatestDatabaseVersion => 1;

}
