 /*
  * Declares three nested enums in the static partial HealthMetrics class, where each member names
  * one metric and its attribute carries that metric's registration data. Within each enum every
  * member has identical MinervaMetric arguments, so the member itself is what tells entries apart.
  * WorkersStateMachine has four members ending in InMilliseconds and adds a Pivots.Reliability
  * dimension type. WorkerRestartedTooManyTimes and WorkerCrash list per-worker entries with no
  * dimension types. Each enum also carries Predefined(Latency, TPS) at type level.
  */
 using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive;

public static partial class HealthMetrics
{
    // ReSharper disable InconsistentNaming
    // ReSharper disable UnusedMember.Global
    // ReSharper disable UnusedType.Global

    [Predefined(Predefined.Latency, Predefined.TPS)]
    public enum WorkersStateMachine
    {
        /// <summary>
        /// All four members share the same two strings, MetricType.Long and the Pivots.Reliability
        /// dimension type; keep DimensionTypes when adding a member so it matches its siblings.
        /// </summary>
        [MinervaMetric("hu5cv9nw", "j4rn/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.Reliability)])]
        PauseAllInMilliseconds,
        [MinervaMetric("hu5cv9nw", "j4rn/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.Reliability)])]
        ResumeAllInMilliseconds,
        [MinervaMetric("hu5cv9nw", "j4rn/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.Reliability)])]
        StopAllInMilliseconds,
        /// <summary>
        /// The [typeof(...)] collection expression for DimensionTypes needs C# 12 or later.
        /// </summary>
        [MinervaMetric("hu5cv9nw", "j4rn/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.Reliability)])]
        RefreshAllInMilliseconds
    }

    /// <summary>
    /// Lists 27 members, one fewer than WorkerCrash, which alone has NamedPipeServer;
    /// SyncReconciliation also sits earlier here, so the two enums' integer values differ for the
    /// same name.
    /// </summary>
    [Predefined(Predefined.Latency, Predefined.TPS)]
    public enum WorkerRestartedTooManyTimes
    {
        /// <summary>
        /// Every member uses the same two strings and MetricType.Long, with no DimensionTypes,
        /// unlike WorkersStateMachine.
        /// </summary>
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        FeedbackCampaignSettings,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        ScheduleService,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        ScheduleWatcher,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        Sync,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        ManualDownloader,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        ManualUploader,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        EventService,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        CloudDriveGetChanges,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        CloudDriveAccountRefresh,
        /// <summary>
        /// Value 9 here but 17 in WorkerCrash, and CrashReporter after it is 10 here but 9 there,
        /// so casting one enum to the other by integer would pair different names; match them by
        /// name.
        /// </summary>
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        SyncReconciliation,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        CrashReporter,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        AppUpdater,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        AppKillSwitch,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        AppSettings,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        AccessToken,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        SyncWatcher,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        FileScanner,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        Performance,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        MarketplaceDeprecation,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        Thumbnail,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        BackupMetrics,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        CheckProgress,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        WeblabCache,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        OutageSettings,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        Quota,
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        WeblabNativeClient,
        /// <summary>
        /// Appending new members at the end keeps the integer values of existing members unchanged;
        /// inserting one in the middle shifts every later member by one.
        /// </summary>
        [MinervaMetric("jovxw5qu", "kofo/2/02330460", MetricType.Long)]
        Notifications
    }

    /// <summary>
    /// Holds 28 members, the same names as WorkerRestartedTooManyTimes plus NamedPipeServer, in a
    /// different order.
    /// </summary>
    [Predefined(Predefined.Latency, Predefined.TPS)]
    public enum WorkerCrash
    {
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        FeedbackCampaignSettings,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        ScheduleService,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        ScheduleWatcher,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        Sync,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        ManualDownloader,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        ManualUploader,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        EventService,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        CloudDriveGetChanges,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        CloudDriveAccountRefresh,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        CrashReporter,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        AppUpdater,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        AppKillSwitch,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        AppSettings,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        AccessToken,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        SyncWatcher,
        /// <summary>
        /// Only this enum has NamedPipeServer; a worker added here may need a matching entry in the
        /// restart enum if both are expected to cover it.
        /// </summary>
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        NamedPipeServer,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        FileScanner,
        /// <summary>
        /// Placed after FileScanner here, whereas the restart enum lists SyncReconciliation right
        /// before CrashReporter.
        /// </summary>
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        SyncReconciliation,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        Performance,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        MarketplaceDeprecation,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        Thumbnail,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        BackupMetrics,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        CheckProgress,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        WeblabCache,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        OutageSettings,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        Quota,
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        WeblabNativeClient,
        /// <summary>
        /// Last value, 27, against 26 for the same name in WorkerRestartedTooManyTimes.
        /// </summary>
        [MinervaMetric("4mjk7abv", "d4le/2/02330460", MetricType.Long)]
        Notifications
    }

    // ReSharper restore UnusedType.Global
    // ReSharper restore UnusedMember.Global
    // ReSharper restore InconsistentNaming
}
