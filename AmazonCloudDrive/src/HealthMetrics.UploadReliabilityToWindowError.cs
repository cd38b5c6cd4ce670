/*
 * Declares, inside the static partial class HealthMetrics, a set of enums whose members act as
 * metric identifiers. The enums hold no logic; the metadata sits in attributes instead. Each
 * member's MinervaMetric attribute gives two identifying strings and a MetricType of Long. Some
 * members also set dimension types, fixed dimensions or a sampling rate. Enum-level Predefined and
 * WindowedMetric attributes tag whole groups, while UrlRouter and WindowError carry no attributes
 * at all.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.Authentication;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive;

public static partial class HealthMetrics
{
    /// <summary>
    /// All six members carry the same string pair and the same Pivots.UploadReliabilityRetryIndex
    /// dimension type, with no sampling rate set. They therefore differ only by member name and by
    /// their implicit integer values, 0 for Success up to 5 for CombinedFailure.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum UploadReliability
    {
        [MinervaMetric(
            "zr8z79va",
            "3svp/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.UploadReliabilityRetryIndex)])]
        Success,
        [MinervaMetric(
            "zr8z79va",
            "3svp/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.UploadReliabilityRetryIndex)])]
        CompletedManualRetry,
        [MinervaMetric(
            "zr8z79va",
            "3svp/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.UploadReliabilityRetryIndex)])]
        CombinedSuccess,
        [MinervaMetric(
            "zr8z79va",
            "3svp/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.UploadReliabilityRetryIndex)])]
        Failure,
        [MinervaMetric(
            "zr8z79va",
            "3svp/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.UploadReliabilityRetryIndex)])]
        FailedManualRetry,
        [MinervaMetric(
            "zr8z79va",
            "3svp/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.UploadReliabilityRetryIndex)])]
        CombinedFailure,
    }

    /// <summary>
    /// UploadRestarted is the only enum here with a WindowedMetric attribute, set to 60. Its eight
    /// members share one string pair and declare neither dimensions nor a sampling rate.
    /// </summary>
    [WindowedMetric(60)]
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum UploadRestarted
    {
        [MinervaMetric(
            "s2utgrbd",
            "zhbb/2/01330600",
            MetricType.Long)]
        Processing,
        [MinervaMetric(
            "s2utgrbd",
            "zhbb/2/01330600",
            MetricType.Long)]
        Retrying,
        [MinervaMetric(
            "s2utgrbd",
            "zhbb/2/01330600",
            MetricType.Long)]
        Completing,
        [MinervaMetric(
            "s2utgrbd",
            "zhbb/2/01330600",
            MetricType.Long)]
        Completed,
        [MinervaMetric(
            "s2utgrbd",
            "zhbb/2/01330600",
            MetricType.Long)]
        Reupdate,
        [MinervaMetric(
            "s2utgrbd",
            "zhbb/2/01330600",
            MetricType.Long)]
        Errored,
        [MinervaMetric(
            "s2utgrbd",
            "zhbb/2/01330600",
            MetricType.Long)]
        IgnoredPossibleConflict,
        [MinervaMetric(
            "s2utgrbd",
            "zhbb/2/01330600",
            MetricType.Long)]
        SchedulePaused,
    }

    /// <summary>
    /// The single member takes a RetryReason dimension type. RetryReason, and TransferStatus below,
    /// are named without the Pivots prefix that most dimension types here use.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum UploadRetryReason
    {
        [MinervaMetric(
            "iszcvz00",
            "ha53/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(RetryReason)])]
        Latency,
    }

    /// <summary>
    /// Latency has a TransferStatus dimension type and a SamplingRate of 0.5; no other member in
    /// these enums uses that rate.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum UploadStatus
    {
        [MinervaMetric(
            "8dkkn0gj",
            "m54v/2/03330400",
            MetricType.Long,
            DimensionTypes = [typeof(TransferStatus)],
            SamplingRate = 0.5)]
        Latency,
    }

    /// <summary>
    /// Members fall into three groups keyed by their string pair, and each group uses a single
    /// sampling rate. The pair starting "8z9a1iq2" always goes with 0.05, "s1h60r5r" with 1, and
    /// "ix03u0m6" with 0.1. A new member should copy both strings and the rate of the group it
    /// joins, so that this pairing still holds.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum Uploads
    {
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.05)]
        Bps,
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.05)]
        Bytes,
        /// <summary>
        /// Count, Failure and Success form the one group in Uploads with SamplingRate 1. Within
        /// that group, Failure alone has no Pivots.FileSize dimension type.
        /// </summary>
        [MinervaMetric(
            "s1h60r5r",
            "ibne/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 1)]
        Count,
        [MinervaMetric(
            "s1h60r5r",
            "ibne/2/01330600",
            MetricType.Long,
            SamplingRate = 1)]
        Failure,
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.05)]
        Image,
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.05)]
        Other,
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.05)]
        OverFiveGigaByteVideoFileCount,
        /// <summary>
        /// QueueBytes through Resumed keep the 0.05 group's string pair and rate. They drop the
        /// Pivots.FileSize dimension type that Bps, Bytes, Image, Other,
        /// OverFiveGigaByteVideoFileCount and Video carry.
        /// </summary>
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            SamplingRate = 0.05)]
        QueueBytes,
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            SamplingRate = 0.05)]
        QueueCount,
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            SamplingRate = 0.05)]
        QueueEmpty,
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            SamplingRate = 0.05)]
        ReAddSkippedRecords,
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            SamplingRate = 0.05)]
        Resumed,
        /// <summary>
        /// Retries opens the 0.1 group. Within it, Retries, Skipped and TimeSinceDiscoveredToUpload
        /// declare no dimension type, while TimeInMilliseconds, TransmittedBytes and
        /// ZeroByteFileCount use Pivots.FileSize.
        /// </summary>
        [MinervaMetric(
            "ix03u0m6",
            "vz19/2/02330460",
            MetricType.Long,
            SamplingRate = 0.1)]
        Retries,
        [MinervaMetric(
            "ix03u0m6",
            "vz19/2/02330460",
            MetricType.Long,
            SamplingRate = 0.1)]
        Skipped,
        [MinervaMetric(
            "s1h60r5r",
            "ibne/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 1)]
        Success,
        [MinervaMetric(
            "ix03u0m6",
            "vz19/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.1)]
        TimeInMilliseconds,
        [MinervaMetric(
            "ix03u0m6",
            "vz19/2/02330460",
            MetricType.Long,
            SamplingRate = 0.1)]
        TimeSinceDiscoveredToUpload,
        [MinervaMetric(
            "ix03u0m6",
            "vz19/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.1)]
        TransmittedBytes,
        /// <summary>
        /// Video and ZeroByteFileCount are adjacent but sit in different groups: Video takes the
        /// 0.05 pair, and ZeroByteFileCount takes the 0.1 pair.
        /// </summary>
        [MinervaMetric(
            "8z9a1iq2",
            "v7y7/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.05)]
        Video,
        [MinervaMetric(
            "ix03u0m6",
            "vz19/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.FileSize)],
            SamplingRate = 0.1)]
        ZeroByteFileCount,
    }

    /// <summary>
    /// Upsell passes a fixed Dimensions array holding the value Pivots.Info.Name, rather than a
    /// DimensionTypes array of types. Both members share that array and the same string pair.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum Upsell
    {
        [MinervaMetric(
            "z86xcc38",
            "c8mb/2/02330460",
            MetricType.Long,
            Dimensions = [Pivots.Info.Name])]
        NotNowClicked,
        [MinervaMetric(
            "z86xcc38",
            "c8mb/2/02330460",
            MetricType.Long,
            Dimensions = [Pivots.Info.Name])]
        BuyMoreStorageClicked,
    }

    /// <summary>
    /// UrlRouter is a plain enum with no attributes, unlike its neighbours. Its members take
    /// implicit values from Errored as 0 through Success as 4. Inserting a member shifts the value
    /// of every member after it, and default(UrlRouter) is Errored.
    /// </summary>
    public enum UrlRouter
    {
        Errored,
        HandlerNotFound,
        EventNotFound,
        BadRequest,
        Success,
    }

    /// <summary>
    /// The one member takes a Page dimension type; the trailing 2 is part of the member name as
    /// declared.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum WebView
    {
        [MinervaMetric(
            "uxt1pemi",
            "wla9/2/03330400",
            MetricType.Long,
            DimensionTypes = [typeof(Page)])]
        ShowWebView2,
    }

    /// <summary>
    /// All eleven members share one string pair. The first five declare no dimension type, while
    /// the last six, from CacheWorkerRefresh on, add Pivots.Attempt.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum Weblab
    {
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long)]
        GetAssignmentException, // Number of times a get assignment encounters an exception
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long)]
        GetCacheAssignmentException, // Number of times a get assignment from cache encounters an exception
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long)]
        GetServiceAssignmentException, // Number of times a get assignment from service encounters an exception
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long)]
        RecordTriggerFailed, // A failure count for when experiment assignment does not get recording for reporting
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long)]
        WeblabCacheRefreshAssignment, // Number of times get assignment from cache is called use to calculate hit rate/miss rate
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        CacheWorkerRefresh, // Cache worker refresh and number of times it ran
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        InitializeWeblabCache, // Initialization of Weblab Assignment from server
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        TryGetAssignmentAttempt, // How many attempts to get call getassignment from cache
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        UpdateAllCacheFromService, // Update the local cache with the latest server values
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        WeblabServiceGetAssignment, // Weblab providing a values from the service
        [MinervaMetric(
            "h8zyqrvq",
            "y7ke/2/01330600",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        WeblabCacheGetAssignment, // Weblab providing values from the cache
    }

    /// <summary>
    /// WeblabNativeClient uses the same first string as Weblab but pairs it with a different second
    /// string. Its members are therefore not interchangeable with Weblab's, even where their names
    /// look alike.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum WeblabNativeClient
    {
        [MinervaMetric(
            "h8zyqrvq",
            "9ecv/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        Initialization, // Initialization of Weblab Assignment from server with fetch time
        /// <summary>
        /// Unlike the other three members of WeblabNativeClient, InitializationTimeInSeconds
        /// carries no Pivots.Attempt dimension type.
        /// </summary>
        [MinervaMetric(
            "h8zyqrvq",
            "9ecv/2/02330460",
            MetricType.Long)]
        InitializationTimeInSeconds, // Time it to initialize the Weblab Assignment from server in seconds
        [MinervaMetric(
            "h8zyqrvq",
            "9ecv/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        AllExperimentsTreatmentRefresh, // Get all treatment assignment for all experiments that client refresh require the treatments to be updated.
        [MinervaMetric(
            "h8zyqrvq",
            "9ecv/2/02330460",
            MetricType.Long,
            DimensionTypes = [typeof(Pivots.Attempt)])]
        TreatmentRefresh, // Get assignment for a specific refresh with Attempt counter
    }

    /// <summary>
    /// Seventeen of the eighteen members share one string pair and set no dimensions or sampling
    /// rate. Their implicit values run from About as 0 in declaration order, so reordering members
    /// changes those values.
    /// </summary>
    [Predefined(Predefined.Android2, Predefined.Android)]
    public enum WindowOpened
    {
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        About,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        Login,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        Campaign,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        Onboarding,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        Preferences,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        ReleaseNotes,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        StatusScreen,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        StatusPopup,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        SelectiveSync,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        BackupConfig,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        Activity,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        AlbumPicker,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        CloudPicker,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        AutoConnect,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        UpsellWindow,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        Ftue,
        [MinervaMetric(
            "989vcfdv",
            "b2tj/2/01330600",
            MetricType.Long)]
        ErrorWindow,
        /// <summary>
        /// NameConflictModal keeps the enum's first string but is the only member here with a
        /// different second string.
        /// </summary>
        [MinervaMetric(
            "989vcfdv",
            "jsfm/2/04330400",
            MetricType.Long)]
        NameConflictModal,
    }

    /// <summary>
    /// WindowError is a plain enum with no attributes and a single member. TitleBarResize therefore
    /// has value 0 and equals default(WindowError), so an unset field of this type reads as
    /// TitleBarResize.
    /// </summary>
    public enum WindowError
    {
        TitleBarResize,
    }
}
