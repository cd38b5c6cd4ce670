/*
 * Declares, inside the static partial class HealthMetrics, nested enums whose members name
 * individual health counters, grouped by area: drive details, endpoints, error-window actions,
 * fatal conditions, file-system events, Ftue steps, banners, mass deletes, uploads and name
 * conflicts. Most members carry a MinervaMetric attribute giving two identifier strings, the value
 * type MetricType.Long, and sometimes dimension names or dimension types that qualify the count.
 * Most enums are also marked Predefined with Cloudastructure and Database. Nothing here runs; the
 * attributes are metadata, so editing their arguments changes only what is attached to each
 * member.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive;

public static partial class HealthMetrics
{
    /// <summary>
    /// All five members share one pair of identifier strings, so within this enum they are told
    /// apart only by member name.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum DriveDetails
    {
        /// <summary>
        /// Enum members get implicit values from 0 in declaration order, so inserting a member
        /// before existing ones renumbers every member after it.
        /// </summary>
        [MinervaMetric("oqer2xkx", "glv8/2/033304c0", MetricType.Long)] GetDriveDetailsSuccess,
        [MinervaMetric("oqer2xkx", "glv8/2/033304c0", MetricType.Long)] GetDriveDetailsFailure,
        [MinervaMetric("oqer2xkx", "glv8/2/033304c0", MetricType.Long)] IsExternal,
        [MinervaMetric("oqer2xkx", "glv8/2/033304c0", MetricType.Long)] IsRemovable,
        /// <summary>
        /// DriveFormat is the only member here with a dimension, and it passes
        /// Pivots.DriveFormat.Name through Dimensions as a name, whereas most other enums pass a
        /// type through DimensionTypes.
        /// </summary>
        [MinervaMetric("oqer2xkx", "glv8/2/033304c0", MetricType.Long, Dimensions = [Pivots.DriveFormat.Name])]
        DriveFormat
    }

    /// <summary>
    /// The three transfer members share identifiers and are qualified by the Pivots.Endpoints type,
    /// while CdasMigrationMatch uses its own identifiers and dimension type.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum Endpoints
    {
        [MinervaMetric("1vh70azl", "dp7d/2/04330460", MetricType.Long, DimensionTypes = [typeof(Pivots.Endpoints)])]
        Upload,
        [MinervaMetric("1vh70azl", "dp7d/2/04330460", MetricType.Long, DimensionTypes = [typeof(Pivots.Endpoints)])]
        MultipartUpload,
        [MinervaMetric("1vh70azl", "dp7d/2/04330460", MetricType.Long, DimensionTypes = [typeof(Pivots.Endpoints)])]
        Download,
        /// <summary>
        /// CdasMigrationMatch is the only member in this file with its own Predefined attribute,
        /// adding Predefined.Success beside the enum-level marker.
        /// </summary>
        [MinervaMetric("pneujhgb", "b4g0/2/04330660", MetricType.Long, DimensionTypes = [typeof(Pivots.CdasMigrationMatch)])]
        [Predefined(Predefined.Success)]
        CdasMigrationMatch
    }

    /// <summary>
    /// Each member names an action in the error window; all five share one identifier pair and
    /// carry no dimension.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum ErrorWindow
    {
        [MinervaMetric("8bqhvka7", "0bu5/2/01330600", MetricType.Long)] Dismiss,
        [MinervaMetric("8bqhvka7", "0bu5/2/01330600", MetricType.Long)] Fix,
        [MinervaMetric("8bqhvka7", "0bu5/2/01330600", MetricType.Long)] ReAddSkippedRecords,
        [MinervaMetric("8bqhvka7", "0bu5/2/01330600", MetricType.Long)] RetryAll,
        [MinervaMetric("8bqhvka7", "0bu5/2/01330600", MetricType.Long)] Retry
    }

    /// <summary>
    /// Fatal collects unrelated fatal conditions under one identifier pair; they differ only in
    /// which dimension type, if any, qualifies the count.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum Fatal
    {
        /// <summary>
        /// The three max-retries members are the ones qualified by Database.TransferError, so their
        /// counts can be split by transfer error.
        /// </summary>
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        BackupUploadMaxRetriesExceeded,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        ManualUploadMaxRetriesExceeded,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        ManualDownloadMaxRetriesExceeded,
        /// <summary>
        /// From here on the members carry no dimension, except TooManyRequests.
        /// </summary>
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long)]
        RestartedTooManyTimes,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long)]
        WorkerCrash,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long)]
        RefreshAccessToken,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long)]
        CannotRetreiveGetEndpoints,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long)]
        LoginPageLoad,
        /// <summary>
        /// TooManyRequests takes its dimension type from HealthMetrics.Request, another nested type
        /// of this class.
        /// </summary>
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long, DimensionTypes = [typeof(HealthMetrics.Request)])]
        TooManyRequests,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long)]
        StreamFailure,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long)]
        FailedToCreateDesktopShortcut,
        [MinervaMetric("mh75eo75", "ki4c/2/02330460", MetricType.Long)]
        UnknownCompletingStatusReceived
    }

    /// <summary>
    /// Count and TimeInMilliseconds share identifiers, pairing a count with a duration in
    /// milliseconds.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum FileSystemCounter
    {
        [MinervaMetric("f0peuozb", "uwni/2/01330600", MetricType.Long)]
        Count,
        [MinervaMetric("f0peuozb", "uwni/2/01330600", MetricType.Long)]
        TimeInMilliseconds
    }

    /// <summary>
    /// Both members share identifiers and differ only by name, which lets a count taken before
    /// event grouping be set against one taken after.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum FileSystemEvent
    {
        [MinervaMetric("d8hokfky", "jva6/2/02330460", MetricType.Long)]
        BeforeEventGrouping,
        [MinervaMetric("d8hokfky", "jva6/2/02330460", MetricType.Long)]
        AfterEventGrouping
    }

    /// <summary>
    /// FileSystemFolderEvent and FileSystemFileEvent pass identical attribute arguments, so their
    /// ChangeType members carry the same metadata and are told apart only by enclosing enum.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum FileSystemFolderEvent
    {
        [MinervaMetric("w9unn1me", "o9w0/2/01330600", MetricType.Long, DimensionTypes = [typeof(ChangeType)])]
        ChangeType
    }

    /// <summary>
    /// Changing these arguments without changing FileSystemFolderEvent makes the two enums'
    /// metadata differ.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum FileSystemFileEvent
    {
        [MinervaMetric("w9unn1me", "o9w0/2/01330600", MetricType.Long, DimensionTypes = [typeof(ChangeType)])]
        ChangeType
    }

    /// <summary>
    /// UnknownExtension is qualified by Pivots.Info.Name, passed through Dimensions as a name
    /// rather than a type.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum FileType
    {
        [MinervaMetric("vrkqhcjj", "vzy6/2/03330400", MetricType.Long, Dimensions = [Pivots.Info.Name])]
        UnknownExtension
    }

    /// <summary>
    /// Ftue members name pages and folder actions of the window; all share one identifier pair.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum Ftue
    {
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        ShouldOpen,
        /// <summary>
        /// WindowOpen is qualified by FtueWindowSource, imported from the
        /// Amazon.CloudDrive.UI.FtueWindow namespace, so an opening can be split by source.
        /// </summary>
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long, DimensionTypes = [typeof(FtueWindowSource)])]
        WindowOpen,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        Completed,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        ShouldShowFolderSelectAnyFoldersPage,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        WelcomePageOpen,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        FolderSelectAnyFoldersPageOpen,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        UpsellPageOpen,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        BulkDownloadPageOpen,
        /// <summary>
        /// FolderListErrorInFTUE is the only other qualified member here, using
        /// Pivots.FTUEFolderListErrorType.
        /// </summary>
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FTUEFolderListErrorType)])]
        FolderListErrorInFTUE,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        FolderListShownInFTUE,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        AddFolderClicked,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        FolderAdded,
        [MinervaMetric("r4f33dv0", "i9o4/2/02330460", MetricType.Long)]
        FolderRemoved
    }

    /// <summary>
    /// Generic members have no meaning given in this file; the first ten carry identical
    /// MinervaMetric attributes.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum Generic
    {
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_1,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_2,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_3,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_4,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_5,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_6,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_7,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_8,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_9,
        [MinervaMetric("coxs26dm", "jxod/2/04330400", MetricType.Long)]
        Placeholder_10,

        /// <summary>
        /// Placeholder_11 through Placeholder_20 carry no MinervaMetric attribute, unlike the first
        /// ten, so no identifier strings are attached to them.
        /// </summary>
        Placeholder_11,
        Placeholder_12,
        Placeholder_13,
        Placeholder_14,
        Placeholder_15,
        Placeholder_16,
        Placeholder_17,
        Placeholder_18,
        Placeholder_19,
        Placeholder_20
    }

    /// <summary>
    /// InstallerUrlHandler has neither a Predefined nor a MinervaMetric attribute; its single
    /// member Quit has the implicit value 0.
    /// </summary>
    public enum InstallerUrlHandler
    {
        Quit
    }

    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum LseBanner
    {
        /// <summary>
        /// Shown is qualified by Pivots.OutageRegion, while Hidden carries no dimension.
        /// </summary>
        [MinervaMetric("q5ap72um", "38q7/2/03330460", MetricType.Long, DimensionTypes = [typeof(Pivots.OutageRegion)])]
        Shown,
        [MinervaMetric("q5ap72um", "38q7/2/03330460", MetricType.Long)]
        Hidden
    }

    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum MassDelete
    {
        /// <summary>
        /// Local and Cloud share identifiers and carry no dimension.
        /// </summary>
        [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
        Local,
        [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
        Cloud
    }

    /// <summary>
    /// One member per media category, with OtherComplete for anything neither photo nor video, all
    /// under the same identifiers.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum MediaTypeComplete
    {
        [MinervaMetric("yqw7r815", "wgze/2/01330600", MetricType.Long)]
        PhotosComplete,
        [MinervaMetric("yqw7r815", "wgze/2/01330600", MetricType.Long)]
        VideosComplete,
        [MinervaMetric("yqw7r815", "wgze/2/01330600", MetricType.Long)]
        OtherComplete
    }

    /// <summary>
    /// Opened, Closed and DoNotShowAgain share identifiers; none has a dimension.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum ModalView
    {
        [MinervaMetric("c30oq4cx", "exxe/2/03330400", MetricType.Long)]
        Opened,
        [MinervaMetric("c30oq4cx", "exxe/2/03330400", MetricType.Long)]
        Closed,
        [MinervaMetric("c30oq4cx", "exxe/2/03330400", MetricType.Long)]
        DoNotShowAgain
    }

    /// <summary>
    /// Three members name specific exception types and Other stands for any other exception; all
    /// share one identifier pair.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum MultipartUploadPartException
    {
        [MinervaMetric("ude5ylvd", "n293/2/01330600", MetricType.Long)]
        WebException,
        [MinervaMetric("ude5ylvd", "n293/2/01330600", MetricType.Long)]
        IOException,
        [MinervaMetric("ude5ylvd", "n293/2/01330600", MetricType.Long)]
        ObjectDisposedException,
        [MinervaMetric("ude5ylvd", "n293/2/01330600", MetricType.Long)]
        Other
    }

    /// <summary>
    /// MultipartUploadPartUpload has no attributes at all; its members keep implicit values in
    /// declaration order, Count 0, Bytes 1, TimeInMilliseconds 2 and Bps 3.
    /// </summary>
    public enum MultipartUploadPartUpload
    {
        Count,
        Bytes,
        TimeInMilliseconds,
        Bps
    }

    /// <summary>
    /// Every member shares the first identifier string, and all but Counter share the second as
    /// well.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum MultipartUploads
    {
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        Count,
        /// <summary>
        /// Counter differs from its siblings by a distinct second identifier string and a
        /// Database.ManualUpload.ConflictResolution dimension, the same type NameConflictError
        /// uses.
        /// </summary>
        [MinervaMetric("mdn9g69n", "ym6i/2/04330400", MetricType.Long, DimensionTypes = [typeof(Database.ManualUpload.ConflictResolution)])]
        Counter,
        /// <summary>
        /// Bytes, TimeInMilliseconds and Bps follow Count with the same identifiers and no
        /// dimension.
        /// </summary>
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        Bytes,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        TimeInMilliseconds,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        Bps,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        Image,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        Video,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        Other,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        Completed,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        Expired,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        UploadCompleting,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        UploadFailed,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        ResumeCompleting,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        ResumeFailed,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        CompletingFailed,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        NameConflictSkip,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        NameConflictOverwrite,
        [MinervaMetric("mdn9g69n", "nex7/2/01330600", MetricType.Long)]
        BackupUploadOverwrite
    }

    /// <summary>
    /// Resolved and Precheck are both qualified by Database.ManualUpload.ConflictResolution, so
    /// each count can be split by the chosen resolution.
    /// </summary>
    [Predefined(Predefined.Cloudastructure, Predefined.Database)]
    public enum NameConflictError
    {
        [MinervaMetric("zs0rrtwy", "uep5/2/02330460", MetricType.Long, DimensionTypes = [typeof(Database.ManualUpload.ConflictResolution)])]
        Resolved,
        [MinervaMetric("zs0rrtwy", "uep5/2/02330460", MetricType.Long, DimensionTypes = [typeof(Database.ManualUpload.ConflictResolution)])]
        Precheck
    }
}
