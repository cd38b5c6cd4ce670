/*
 * Declares the health metrics of this client as nested public enums inside a partial static class,
 * one enum per area (sync, uploads, downloads, thumbnails, timeouts, updater and so on). Each enum
 * member is a metric key whose attribute carries two identifier strings, the value type
 * MetricType.Long and, for some members, extra dimensions given as types (DimensionTypes), as
 * values (Dimensions) or an explicit Name. Every enum here is also marked Predefined(Country,
 * Marketplace). Members of one enum share the same pair of strings, except in UploadFunnel, which
 * uses two pairs. The declarations hold no logic; they are data read through their attributes.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive;

public static partial class HealthMetrics
{
    /// <summary>
    /// All three members share one pair of strings, but only SushiFailed also declares the
    /// Pivots.SushiError dimension type, so SushiSent and SushiProcessed carry no error breakdown.
    /// A new member should copy the shared pair so it stays with the others.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum Sushi
    {
        [MinervaMetric("4a8la5ou", "j5jb/2/02330460", MetricType.Long)]
        SushiSent,
        [MinervaMetric("4a8la5ou", "j5jb/2/02330460", MetricType.Long)]
        SushiProcessed,
        [MinervaMetric("4a8la5ou", "j5jb/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.SushiError)])]
        SushiFailed
    }

    /// <summary>
    /// Five banner events with the same pair of strings and no extra dimensions. Members get
    /// implicit values counting up from zero, so inserting one in the middle shifts the numbers of
    /// every member after it.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncDeprecationBanner
    {
        [MinervaMetric("4e2dt2tl", "jzti/2/02330460", MetricType.Long)]
        ShouldShow,
        [MinervaMetric("4e2dt2tl", "jzti/2/02330460", MetricType.Long)]
        Dismissed,
        [MinervaMetric("4e2dt2tl", "jzti/2/02330460", MetricType.Long)]
        ShouldNotShow,
        [MinervaMetric("4e2dt2tl", "jzti/2/02330460", MetricType.Long)]
        HyperlinkClicked,
        [MinervaMetric("4e2dt2tl", "jzti/2/02330460", MetricType.Long)]
        Created
    }

    /// <summary>
    /// Same layout as SyncUploads but with no dimension types, so download figures cannot be split
    /// by file size the way upload figures can.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncDownloads
    {
        [MinervaMetric("oyb6ntqr", "s5ym/2/01330600", MetricType.Long)]
        Bps,
        [MinervaMetric("oyb6ntqr", "s5ym/2/01330600", MetricType.Long)]
        Bytes,
        [MinervaMetric("oyb6ntqr", "s5ym/2/01330600", MetricType.Long)]
        Count,
        [MinervaMetric("oyb6ntqr", "s5ym/2/01330600", MetricType.Long)]
        Image,
        [MinervaMetric("oyb6ntqr", "s5ym/2/01330600", MetricType.Long)]
        Other,
        [MinervaMetric("oyb6ntqr", "s5ym/2/01330600", MetricType.Long)]
        Success,
        [MinervaMetric("oyb6ntqr", "s5ym/2/01330600", MetricType.Long)]
        TimeInMilliseconds,
        [MinervaMetric("oyb6ntqr", "s5ym/2/01330600", MetricType.Long)]
        Video
    }

    /// <summary>
    /// Eleven sync engine events on one shared pair of strings; none declares a dimension, so
    /// QueueCount, QueueBytes and the event counters differ only by member.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncEngine
    {
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        FallbackToCreateUpdateDelete,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        SkippingOperationAsParentFolderMissing,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        QueueCount,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        QueueBytes,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        QueueEmpty,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        AvailableNodeInTrash,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        ParentPathNotSynced,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        FileRetrying,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        FolderRetrying,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        DeletingCloudFolderWithUnselectedChildren,
        [MinervaMetric("1pnteikq", "tjef/2/01330600", MetricType.Long)]
        RecordOutsideSyncFolder
    }

    /// <summary>
    /// The single Latency member is split by Database.TransferError, the same dimension type that
    /// UploadError and several UploadFunnel members use.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncError
    {
        [MinervaMetric("p22vopw3", "q67b/2/01330600", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        Latency
    }

    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncOperation
    {
        /// <summary>
        /// Uses Dimensions with the value Pivots.SyncOperation.Type instead of DimensionTypes with
        /// a typeof, so this member names a dimension directly rather than through a type.
        /// </summary>
        [MinervaMetric("rlvyjw5w", "7jce/2/01330600", MetricType.Long, Dimensions = [Pivots.SyncOperation.Type])]
        Count
    }

    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncStatus
    {
        /// <summary>
        /// The dimension type is written as Services.FilesSync.SyncStatus because inside
        /// HealthMetrics the bare name SyncStatus resolves to this nested enum, not to that type.
        /// </summary>
        [MinervaMetric("atny6ll8", "ou2f/2/01330600", MetricType.Long, DimensionTypes = [typeof(Services.FilesSync.SyncStatus)])]
        Latency
    }

    /// <summary>
    /// Four migration outcomes on one pair of strings and no dimensions.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncToBackupMigration
    {
        [MinervaMetric("rng5asay", "674s/2/03330460", MetricType.Long)]
        Start,
        [MinervaMetric("rng5asay", "674s/2/03330460", MetricType.Long)]
        Success,
        [MinervaMetric("rng5asay", "674s/2/03330460", MetricType.Long)]
        FailToAddBackup,
        [MinervaMetric("rng5asay", "674s/2/03330460", MetricType.Long)]
        NoActiveSync
    }

    /// <summary>
    /// Banner and dialog events for the migration, all on one pair of strings.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncToBackupMigrationBanner
    {
        [MinervaMetric("3w3ziw6a", "ma2p/2/02330460", MetricType.Long)]
        Shown,
        [MinervaMetric("3w3ziw6a", "ma2p/2/02330460", MetricType.Long)]
        LearnMoreButtonClicked,
        /// <summary>
        /// DialogOpened is the only member here that declares a dimension type,
        /// Pivots.SyncMigrationDialog.
        /// </summary>
        [MinervaMetric("3w3ziw6a", "ma2p/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.SyncMigrationDialog)])]
        DialogOpened,
        [MinervaMetric("3w3ziw6a", "ma2p/2/02330460", MetricType.Long)]
        StartMigrationClicked,
        [MinervaMetric("3w3ziw6a", "ma2p/2/02330460", MetricType.Long)]
        DialogFailedToOpen,
        [MinervaMetric("3w3ziw6a", "ma2p/2/02330460", MetricType.Long)]
        MigrationDialogPositiveButtonClicked,
        [MinervaMetric("3w3ziw6a", "ma2p/2/02330460", MetricType.Long)]
        MigrationDialogNegativeButtonClicked,
        [MinervaMetric("3w3ziw6a", "ma2p/2/02330460", MetricType.Long)]
        MigrationDialogCancelButtonClicked
    }

    /// <summary>
    /// Every one of the eleven upload members declares Pivots.FileSize, so a new member should
    /// carry the same DimensionTypes to stay consistent with the rest of this enum.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum SyncUploads
    {
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        Bps,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        Bytes,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        Count,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        Image,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        Other,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        OverFiveGigaByteVideoFileCount,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        Success,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        TimeInMilliseconds,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        TransmittedBytes,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        Video,
        [MinervaMetric("m7mg6nj5", "2068/2/02330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileSize)])]
        ZeroByteFileCount
    }

    /// <summary>
    /// Each member sets Name explicitly, and the names differ from the member names (Cover maps to
    /// "ThumbnailCover", Loaded to "ThumbnailLoaded"), so renaming a member leaves its Name
    /// unchanged and changing a Name does not rename the member. Every member takes the
    /// Pivots.Attempt dimension.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum Thumbnails
    {
        [MinervaMetric("6c7tg6f3", "banr/2/02330460", MetricType.Long, Name = "ThumbnailCover", DimensionTypes = [typeof(Pivots.Attempt)])]
        Cover,
        [MinervaMetric("6c7tg6f3", "banr/2/02330460", MetricType.Long, Name = "Thumbnail", DimensionTypes = [typeof(Pivots.Attempt)])]
        Thumbnail,
        [MinervaMetric("6c7tg6f3", "banr/2/02330460", MetricType.Long, Name = "ThumbnailLoaded", DimensionTypes = [typeof(Pivots.Attempt)])]
        Loaded,
        /// <summary>
        /// Generation is the only member here with two dimension types, Pivots.MediaType and then
        /// Pivots.Attempt.
        /// </summary>
        [MinervaMetric("6c7tg6f3", "banr/2/02330460", MetricType.Long, Name = "ThumbnailGeneration", DimensionTypes = [typeof(Pivots.MediaType), typeof(Pivots.Attempt)])]
        Generation
    }

    /// <summary>
    /// Read-timeout and slow-connection events for uploads, upload parts and downloads, plus one
    /// for the sync queue, on one shared pair of strings.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum Timeout
    {
        [MinervaMetric("1twd5ss7", "fcxv/2/01330600", MetricType.Long)]
        UploadReadTimeout,
        [MinervaMetric("1twd5ss7", "fcxv/2/01330600", MetricType.Long)]
        UploadSlowConnection,
        [MinervaMetric("1twd5ss7", "fcxv/2/01330600", MetricType.Long)]
        DownloadReadTimeout,
        [MinervaMetric("1twd5ss7", "fcxv/2/01330600", MetricType.Long)]
        DownloadSlowConnection,
        [MinervaMetric("1twd5ss7", "fcxv/2/01330600", MetricType.Long)]
        SyncQueueTimeout,
        [MinervaMetric("1twd5ss7", "fcxv/2/01330600", MetricType.Long)]
        UploadPartReadTimeout,
        [MinervaMetric("1twd5ss7", "fcxv/2/01330600", MetricType.Long)]
        UploadPartSlowConnection
    }

    /// <summary>
    /// Four events on one pair of strings with no dimensions.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum UniqueConstraintViolation
    {
        [MinervaMetric("rzkc3bg4", "03ar/2/01330600", MetricType.Long)]
        Encountered,
        [MinervaMetric("rzkc3bg4", "03ar/2/01330600", MetricType.Long)]
        AttemptedFix,
        [MinervaMetric("rzkc3bg4", "03ar/2/01330600", MetricType.Long)]
        RemovedSelf,
        [MinervaMetric("rzkc3bg4", "03ar/2/01330600", MetricType.Long)]
        ConflictingRecords
    }

    /// <summary>
    /// Sixteen updater events on one pair of strings, none with dimensions, covering the path from
    /// finding an update through download and install to the failure dialog.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum Updater
    {
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        UpdateFound,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        Downloading,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        Started,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        Failed,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        CertificateInvalid,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        InstallerDownloadFailedTimeout,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        InstallerDownloadFailedSlowConnection,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        InstallerNotFound,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        CustomerEligible,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        CustomerIneligible,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        UpdateNotificationClicked,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        UserDeclinedUac,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        AppFailedToTerminate,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        FailedToLaunchInstaller,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        UpdateFailedDialogShown,
        [MinervaMetric("vsj5te9n", "8s3l/2/01330600", MetricType.Long)]
        UpdateFailedDialogPositiveActionClicked
    }

    /// <summary>
    /// Mirrors SyncError: a single Latency member split by Database.TransferError, but with its own
    /// pair of strings.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum UploadError
    {
        [MinervaMetric("c9241ox2", "am2t/2/02330400", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        Latency
    }

    /// <summary>
    /// Two groups share this enum: the six File members use one pair of strings and the four Upload
    /// members another, so a new member must take the pair of the group it belongs to.
    /// </summary>
    [Predefined(Predefined.Country, Predefined.Marketplace)]
    public enum UploadFunnel
    {
        /// <summary>
        /// FileDiscovered is the only member split by Pivots.FileDiscoveredSource; FileProcess and
        /// FileSuccess declare no dimension.
        /// </summary>
        [MinervaMetric("miwnufrl", "2qef/2/01330460", MetricType.Long, DimensionTypes = [typeof(Pivots.FileDiscoveredSource)])]
        FileDiscovered,
        [MinervaMetric("miwnufrl", "2qef/2/01330460", MetricType.Long)]
        FileProcess,
        /// <summary>
        /// The abandoned, error and retry members in both groups are split by
        /// Database.TransferError, while the start, process and success members are not.
        /// </summary>
        [MinervaMetric("miwnufrl", "2qef/2/01330460", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        FileAbandoned,
        [MinervaMetric("miwnufrl", "2qef/2/01330460", MetricType.Long)]
        FileSuccess,
        [MinervaMetric("miwnufrl", "2qef/2/01330460", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        FileError,
        [MinervaMetric("miwnufrl", "2qef/2/01330460", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        FileRetry,
        /// <summary>
        /// First member of the Upload group; it and UploadSuccess use the second pair of strings
        /// and declare no dimension.
        /// </summary>
        [MinervaMetric("2nue02ks", "1t27/2/03330460", MetricType.Long)]
        UploadStarted,
        [MinervaMetric("2nue02ks", "1t27/2/03330460", MetricType.Long)]
        UploadSuccess,
        [MinervaMetric("2nue02ks", "1t27/2/03330460", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        UploadAbandoned,
        [MinervaMetric("2nue02ks", "1t27/2/03330460", MetricType.Long, DimensionTypes = [typeof(Database.TransferError)])]
        UploadError
    }
}
