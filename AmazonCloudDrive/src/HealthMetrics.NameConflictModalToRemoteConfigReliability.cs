/*
 * Declares the metric identifiers for one part of the partial HealthMetrics class as nested enums,
 * one member per metric. In fifteen of the eighteen enums each member carries a MinervaMetric
 * attribute with two identifying strings and MetricType.Long, and some members add a SamplingRate,
 * DimensionTypes or Dimensions. Every attributed enum except Performance uses a single string pair
 * for all of its members. Native, NetworkAccessSource and Reliability have neither attribute. A
 * member with no explicit value counts up from the one before it, so declaration order fixes the
 * numbers: appending keeps existing values, and inserting in the middle shifts every later member
 * by one.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive;

public static partial class HealthMetrics
{
    /// <summary>
    /// Every attributed enum carries these same Predefined arguments. The seven members share one
    /// string pair and differ only by name and value, running from Show at 0 to Dequeue at 6.
    /// </summary>
    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum NameConflictModal
    {
        [MinervaMetric("1c9o8kv9", "jpiq/2/02330400", MetricType.Long)] Show = 0,

        [MinervaMetric("1c9o8kv9", "jpiq/2/02330400", MetricType.Long)] DoNotAskAgain,

        [MinervaMetric("1c9o8kv9", "jpiq/2/02330400", MetricType.Long)] Ignore,

        [MinervaMetric("1c9o8kv9", "jpiq/2/02330400", MetricType.Long)] Replace,

        [MinervaMetric("1c9o8kv9", "jpiq/2/02330400", MetricType.Long)] SaveAsNew,

        [MinervaMetric("1c9o8kv9", "jpiq/2/02330400", MetricType.Long)] Enqueue,

        [MinervaMetric("1c9o8kv9", "jpiq/2/02330400", MetricType.Long)] Dequeue,
    }

    /// <summary>
    /// Shown, Clicked and Dismissed take 0, 1 and 2, under a string pair distinct from
    /// NameConflictModal's.
    /// </summary>
    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum NameConflictNotification
    {
        [MinervaMetric("pj6n0ioo", "6rbv/2/03330400", MetricType.Long)] Shown = 0,

        [MinervaMetric("pj6n0ioo", "6rbv/2/03330400", MetricType.Long)] Clicked,

        [MinervaMetric("pj6n0ioo", "6rbv/2/03330400", MetricType.Long)] Dismissed,
    }

    /// <summary>
    /// No attributes are declared here, and the values run from 0 to 2.
    /// </summary>
    public enum Native
    {
        Win10ExplorerFailedToRestart = 0,
        Win10ExplorerRestartTimeInSeconds,
        WinHardwareWatcherFailedToStart,
    }

    /// <summary>
    /// Neither member has an explicit value, so by the language default NoneInDatabase is 0 and
    /// ForceLoad is 1.
    /// </summary>
    public enum NetworkAccessSource
    {
        NoneInDatabase,
        ForceLoad,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum NodeChildren
    {
        /// <summary>
        /// Only ChildrenCount adds a dimension, Pivots.CountStatus; Network (1) and Database (2)
        /// carry the same string pair without one.
        /// </summary>
        [MinervaMetric("tzt5pnwi", "snla/2/04330460", MetricType.Long,
            DimensionTypes = [typeof(Pivots.CountStatus)])]
        ChildrenCount = 0,
        [MinervaMetric("tzt5pnwi", "snla/2/04330460", MetricType.Long)] Network,
        [MinervaMetric("tzt5pnwi", "snla/2/04330460", MetricType.Long)] Database,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum NodePendingCreation
    {
        /// <summary>
        /// Both values are written out, so reordering these two lines would not change their
        /// numbers, unlike the implicitly numbered members elsewhere in this class.
        /// </summary>
        [MinervaMetric("wtf26j7b", "7n23/2/01330600", MetricType.Long)] RetryLater = 0,
        [MinervaMetric("wtf26j7b", "7n23/2/01330600", MetricType.Long)] AbortingRetryLater = 1,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum NotificationIntent
    {
        /// <summary>
        /// NotificationType is the only dimension type in this class that is not qualified with
        /// Pivots.
        /// </summary>
        [MinervaMetric("o1xyshqb", "9dhb/2/01330600", MetricType.Long,
            DimensionTypes = [typeof(NotificationType)])]
        Count = 0,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum Onboarding
    {
        /// <summary>
        /// Seven members numbered 0 to 6; the three InvalidSyncFolder entries differ only in the
        /// kind of drive they name.
        /// </summary>
        [MinervaMetric("b16461ya", "qi66/2/01330600", MetricType.Long)] FolderSelectionOpened = 0,

        [MinervaMetric("b16461ya", "qi66/2/01330600", MetricType.Long)] DifferentSyncFolderChosen,

        [MinervaMetric("b16461ya", "qi66/2/01330600", MetricType.Long)] SyncFolderConflict,

        [MinervaMetric("b16461ya", "qi66/2/01330600", MetricType.Long)] NonDefaultSyncFolderChosen,

        [MinervaMetric("b16461ya", "qi66/2/01330600", MetricType.Long)] InvalidSyncFolderOnSystemDrive,

        [MinervaMetric("b16461ya", "qi66/2/01330600", MetricType.Long)] InvalidSyncFolderOnExternalDrive,

        [MinervaMetric("b16461ya", "qi66/2/01330600", MetricType.Long)] InvalidSyncFolderOnUnknownDrive,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum OneTimeBackups
    {
        /// <summary>
        /// EnumerationTime, FilesEnumerated and EnumerationEmpty take 0, 1 and 2 under one string
        /// pair.
        /// </summary>
        [MinervaMetric("3n3bkizy", "w4v6/2/01330600", MetricType.Long)] EnumerationTime = 0,

        [MinervaMetric("3n3bkizy", "w4v6/2/01330600", MetricType.Long)] FilesEnumerated,

        [MinervaMetric("3n3bkizy", "w4v6/2/01330600", MetricType.Long)] EnumerationEmpty,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum Operation
    {
        /// <summary>
        /// This is the enum's only member, so it is 0 and no other value exists to shift.
        /// </summary>
        [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
        UpdateAccountFeaturesCanceled = 0,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum OutageSettings
    {
        /// <summary>
        /// Only FetchOutageInfoRequest is split by Pivots.Attempt; the other three members,
        /// numbered 1 to 3, have no dimension.
        /// </summary>
        [MinervaMetric("kfxk3b87", "4p5x/2/02330460", MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        FetchOutageInfoRequest = 0,
        [MinervaMetric("kfxk3b87", "4p5x/2/02330460", MetricType.Long)] FetchOutageInfoNoNetwork,
        [MinervaMetric("kfxk3b87", "4p5x/2/02330460", MetricType.Long)] RefreshOutageInfoFailure,
        [MinervaMetric("kfxk3b87", "4p5x/2/02330460", MetricType.Long)]
        OutageSettingsFetchOutageInfoEmptySetting,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum Performance
    {
        /// <summary>
        /// The first fourteen members, 0 to 13, form Average and Max pairs for CPU time, handles,
        /// threads and memory. All of them use SamplingRate 1.0 and are split by Pivots.AppState
        /// and Pivots.DriveWindowState.
        /// </summary>
        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        AbsoluteCpuTimePercentageAverage = 0,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        AbsoluteCpuTimePercentageMax,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        NormalizedCpuTimePercentageAverage,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        NormalizedCpuTimePercentageMax,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        HandleCountAverage,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        HandleCountMax,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        ThreadCountAverage,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        ThreadCountMax,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        PrivateMBAverage,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        PrivateMBMax,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        VirtualMBAverage,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        VirtualMBMax,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        WorkingSetMBAverage,

        [MinervaMetric("krgusoaw", "gi2x/2/02330400", MetricType.Long, SamplingRate = 1.0,
            DimensionTypes = [typeof(Pivots.AppState), typeof(Pivots.DriveWindowState)])]
        WorkingSetMBMax,

        /// <summary>
        /// The string pair changes here, so the last six members, 14 to 19, form a second group
        /// inside the same enum with no dimensions. BusinessMetricEmitted uses 0.01, while the five
        /// after it use 0.1, ten times that rate.
        /// </summary>
        [MinervaMetric("hhtsuaq3", "mydj/2/01330400", MetricType.Long, SamplingRate = 0.01)]
        BusinessMetricEmitted,

        [MinervaMetric("hhtsuaq3", "mydj/2/01330400", MetricType.Long, SamplingRate = 0.1)]
        StartupTaskManagerTime,

        [MinervaMetric("hhtsuaq3", "mydj/2/01330400", MetricType.Long, SamplingRate = 0.1)]
        DatabaseInitTime,

        [MinervaMetric("hhtsuaq3", "mydj/2/01330400", MetricType.Long, SamplingRate = 0.1)]
        DatabaseMaintenanceTime,

        [MinervaMetric("hhtsuaq3", "mydj/2/01330400", MetricType.Long, SamplingRate = 0.1)]
        FileSystemWalkingSpeed,

        [MinervaMetric("hhtsuaq3", "mydj/2/01330400", MetricType.Long, SamplingRate = 0.1)]
        CreateCounterError,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum PostNodeExceptions
    {
        /// <summary>
        /// This member sets Dimensions to a value, Pivots.Info.Name, instead of giving the
        /// DimensionTypes type list used elsewhere in this class.
        /// </summary>
        [MinervaMetric("be2z496v", "tjrw/2/03330460", MetricType.Long, Dimensions = [Pivots.Info.Name])]
        HttpRequestException = 0,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum Preferences
    {
        /// <summary>
        /// Enabled is 0 and Disabled is 1, so each state is its own member rather than one metric
        /// with a flag.
        /// </summary>
        [MinervaMetric("0nvt6izs", "s7pa/2/01330600", MetricType.Long)] NewItemSyncEnabled = 0,

        [MinervaMetric("0nvt6izs", "s7pa/2/01330600", MetricType.Long)] NewItemSyncDisabled,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum QuotaManager
    {
        /// <summary>
        /// Ten members numbered 0 to 9: the success entries (1 to 5) come before the exception
        /// entries (6 to 9), so a new entry added at the end would sit after the exceptions.
        /// </summary>
        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] UploadLimitedByQuotaManager = 0,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] QuotaReservationSucceeded,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] QuotaReleaseSucceeded,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] QuotaReleaseEnqueued,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] QuotaReleaseDequeued,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] QuotaUsageRefreshSucceeded,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] QuotaReservationException,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] QuotaReleaseException,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] ProcessPendingQuotaReleasesException,

        [MinervaMetric("y44pqn2q", "b5mn/2/02330460", MetricType.Long)] QuotaUsageRefreshException,
    }

    public enum Reliability
    {
        /// <summary>
        /// The single member Sync is 0. Inside this class an unqualified Reliability binds to this
        /// enum, which is why the dimension further down is written Pivots.Reliability.
        /// </summary>
        Sync = 0,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum RemoteConfig
    {
        /// <summary>
        /// Both members sample at 0.25, are split by treatment type and weblab name, and share
        /// their string pair with RemoteConfigReliability below.
        /// </summary>
        [MinervaMetric("1az0m2kx", "2ast/2/05330460", MetricType.Long, SamplingRate = 0.25,
            DimensionTypes = [typeof(Pivots.WeblabTreatmentType), typeof(Pivots.WeblabName)])]
        Treatment = 0,

        [MinervaMetric("1az0m2kx", "2ast/2/05330460", MetricType.Long, SamplingRate = 0.25,
                       DimensionTypes = [typeof(Pivots.WeblabTreatmentType), typeof(Pivots.WeblabName)])]
        DeviceTreatment,
    }

    [Predefined(Predefined.Item7, Predefined.Item3)]
    public enum RemoteConfigReliability
    {
        /// <summary>
        /// This enum uses the same string pair as RemoteConfig, but its treatment members split
        /// only by treatment type and set no SamplingRate.
        /// </summary>
        [MinervaMetric("1az0m2kx", "2ast/2/05330460", MetricType.Long,
            DimensionTypes = [typeof(Pivots.WeblabTreatmentType)])]
        RemoteConfigTreatment = 0,

        /// <summary>
        /// This has the same name and value (1) as RemoteConfig.DeviceTreatment, but it is a
        /// separate member with a different attribute, no sampling rate and one dimension instead
        /// of two.
        /// </summary>
        [MinervaMetric("1az0m2kx", "2ast/2/05330460", MetricType.Long,
                       DimensionTypes = [typeof(Pivots.WeblabTreatmentType)])]
        DeviceTreatment,

        /// <summary>
        /// ReadRemoteExperimentOK and DeviceValueOK are split by Pivots.Reliability rather than by
        /// treatment.
        /// </summary>
        [MinervaMetric("1az0m2kx", "2ast/2/05330460", MetricType.Long,
            DimensionTypes = [typeof(Pivots.Reliability)])]
        ReadRemoteExperimentOK,

        /// <summary>
        /// DeviceValue is the only member of this enum with a SamplingRate, 0.25, and it has no
        /// dimension.
        /// </summary>
        [MinervaMetric("1az0m2kx", "2ast/2/05330460", MetricType.Long, SamplingRate = 0.25)]
        DeviceValue,

        [MinervaMetric("1az0m2kx", "2ast/2/05330460", MetricType.Long, DimensionTypes = [typeof(Pivots.Reliability)])]
        DeviceValueOK,
    }
}
