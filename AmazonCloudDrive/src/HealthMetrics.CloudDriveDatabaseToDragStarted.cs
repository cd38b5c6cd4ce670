/*
 * Declares metric names as enum members grouped by area, such as change fetches, node retrieval,
 * CPU bands, crashes and downloads, all nested in the static HealthMetrics class. Most members
 * carry a MinervaMetric attribute with two identifier strings, MetricType.Long, and optionally a
 * SamplingRate and dimensions, and most enums carry a Predefined attribute with BasicId and
 * Operational. Nothing here executes: the attribute arguments are metadata, and the enum member
 * plus its enclosing enum type is what tells one metric from another. Several members share
 * identical identifier pairs and differ only by member name or enclosing enum.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.Minerva.Api;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Please do NOT change any values in the Metrics attributes except for "Dimensions" and "SampleRate".
    /// Failure to do so will drastically affect our data collection and make our data useless.
    /// </summary>
    public static partial class HealthMetrics
    {
        /// <summary>
        /// The Predefined attribute with BasicId and Operational is repeated on most enums below;
        /// CloudNodeUpdaterRetrieval, CloudPicker and DownloadPicker are declared without it.
        /// </summary>
        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum CloudDriveDatabase
        {
            /// <summary>
            /// Three of the four members, this one, GetChangesCheckpointSizeInBytes and
            /// GetChangesSecondsLastCompletion, share one identifier pair at a SamplingRate of 0.1;
            /// GetChangesResponseReadError alone uses a different pair at a rate of 1.
            /// </summary>
            [MinervaMetric(
                "cjsm4h0m", "dslv/2/01330600",
                MetricType.Long,
                SamplingRate = 0.1)]
            GetChangesProcessRateInSeconds,

            [MinervaMetric(
                "cwvtus7b", "acsj/2/01330600",
                MetricType.Long,
                SamplingRate = 1)]
            GetChangesResponseReadError,

            [MinervaMetric(
                "cjsm4h0m", "dslv/2/01330600",
                MetricType.Long,
                SamplingRate = 0.1)]
            GetChangesCheckpointSizeInBytes,

            [MinervaMetric(
                "cjsm4h0m", "dslv/2/01330600",
                MetricType.Long,
                SamplingRate = 0.1)]
            GetChangesSecondsLastCompletion
        }

        /// <summary>
        /// All fifteen members share one identifier pair and set neither SamplingRate nor any
        /// dimension, so those attribute properties keep their defaults.
        /// </summary>
        public enum CloudNodeUpdaterRetrieval
        {
            /// <summary>
            /// No member in this file assigns an explicit value, so each takes its position counted
            /// from 0; RequestSuccess is 2, and inserting a member between RequestMade and
            /// RequestSuccess would make it 3 and renumber every member after it.
            /// </summary>
            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            RetrievalStarted,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            RequestMade,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            RequestSuccess,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            RequestFailure,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            RetrievalSuccess,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            RetrievalFailure,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            RetrievalTimeInMilliseconds,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            SyncLocalContentFound,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            SyncLocalContentNotFound,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            BackupLocalContentFound,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            BackupLocalContentNotFound,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            NodeIdNotPresent,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            SyncTotalRemainingNodes,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            BackupTotalRemainingNodes,

            [MinervaMetric(
                "blny1692", "tnvm/2/01330460",
                MetricType.Long)]
            NodeTrashedOrPurged
        }

        public enum CloudPicker
        {
            /// <summary>
            /// UserRefresh carries no MinervaMetric attribute, so no identifiers, metric type or
            /// sampling rate are declared for it here; DownloadPicker.FolderStatsQueryTime is
            /// declared the same way.
            /// </summary>
            UserRefresh
        }

        /// <summary>
        /// GetChanges, GetNodeIdForLocalId and ListChildren share one identifier pair at a rate of
        /// 1, while Request and Unavailable share a second pair at a rate of 0.1.
        /// </summary>
        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum CloudDriveService
        {
            [MinervaMetric(
                "pgzdf126", "ws3i/2/01330600",
                MetricType.Long,
                SamplingRate = 1)]
            GetChanges,

            [MinervaMetric(
                "pgzdf126", "ws3i/2/01330600",
                MetricType.Long,
                SamplingRate = 1)]
            GetNodeIdForLocalId,

            [MinervaMetric(
                "pgzdf126", "ws3i/2/01330600",
                MetricType.Long,
                SamplingRate = 1)]
            ListChildren,

            [MinervaMetric(
                "kxoxgmog", "euwy/2/01330600",
                MetricType.Long,
                SamplingRate = 0.1)]
            Request,

            [MinervaMetric(
                "kxoxgmog", "euwy/2/01330600",
                MetricType.Long,
                SamplingRate = 0.1)]
            Unavailable
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum ContextMenu
        {
            /// <summary>
            /// AddBackup is split by the Pivots.Attempt dimension type, while FoldersSelected uses
            /// the same identifier pair with no dimension at all.
            /// </summary>
            [MinervaMetric(
                "ozn15l7k", "1adm/2/02330400",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.Attempt) })]
            AddBackup,

            [MinervaMetric(
                "ozn15l7k", "1adm/2/02330400",
                MetricType.Long)]
            FoldersSelected
        }

        /// <summary>
        /// The eleven member names describe contiguous ranges from 0 to 100, five wide from 11
        /// through 50 and twenty-five wide above 50, but the enum holds no bounds itself; every
        /// band has identical attribute arguments, so adding or splitting a band means adding a
        /// member with those same arguments.
        /// </summary>
        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum CpuBand
        {
            /// <summary>
            /// AppState and DriveWindowState are both listed as DimensionTypes, so each band can be
            /// broken down by both pivots at once.
            /// </summary>
            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band0to10,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band11to15,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band16to20,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band21to25,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band26to30,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band31to35,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band36to40,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band41to45,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band46to50,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band51to75,

            [MinervaMetric(
                "kh6l3lk8", "qdjd/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.AppState), typeof(Pivots.DriveWindowState) })]
            Band76to100
        }

        /// <summary>
        /// The first eighteen members, App through DuplicateLimitExceeded, share one identifier
        /// pair and set no sampling rate or dimensions.
        /// </summary>
        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum Crash
        {
            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            App,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Background,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Foreground,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Updater,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Native,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Transfer,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            MainClass,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Operation,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Timer,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Registry,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Intents,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            SuperSocket,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            NegativePerformance,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Other,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Auth,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            Database,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            PostNode,

            [MinervaMetric(
                "tz3ujlpb", "dpni/2/02330460",
                MetricType.Long)]
            DuplicateLimitExceeded,

            /// <summary>
            /// From here to the end of the enum, the four members carry no MinervaMetric attribute,
            /// unlike the eighteen above, and so declare no identifiers here.
            /// </summary>
            UnknownRedirect,

            UnknownPostNodeForbidden,

            QuotaManager,

            WeblabNativeClient
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum CrashOperation
        {
            /// <summary>
            /// All five members use Dimensions rather than DimensionTypes: a fixed list of values
            /// holding Pivots.Info.Name instead of a list of types, together with a SamplingRate of
            /// 0.1.
            /// </summary>
            [MinervaMetric(
                "4kl3srwd", "c9u6/2/03330400",
                MetricType.Long,
                SamplingRate = 0.1,
                Dimensions = new object[] { Pivots.Info.Name })]
            Rule,

            [MinervaMetric(
                "4kl3srwd", "c9u6/2/03330400",
                MetricType.Long,
                SamplingRate = 0.1,
                Dimensions = new object[] { Pivots.Info.Name })]
            RuleIsMatch,

            [MinervaMetric(
                "4kl3srwd", "c9u6/2/03330400",
                MetricType.Long,
                SamplingRate = 0.1,
                Dimensions = new object[] { Pivots.Info.Name })]
            Run,

            [MinervaMetric(
                "4kl3srwd", "c9u6/2/03330400",
                MetricType.Long,
                SamplingRate = 0.1,
                Dimensions = new object[] { Pivots.Info.Name })]
            Found,

            [MinervaMetric(
                "4kl3srwd", "c9u6/2/03330400",
                MetricType.Long,
                SamplingRate = 0.1,
                Dimensions = new object[] { Pivots.Info.Name })]
            PersistAsync
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum DesktopDatabase
        {
            /// <summary>
            /// Multipart and MultipartException share one identifier pair and are both split by the
            /// Pivots.DatabaseActionName dimension type.
            /// </summary>
            [MinervaMetric(
                "8b6q5coq", "fm5d/2/03330460",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.DatabaseActionName) })]
            Multipart,

            [MinervaMetric(
                "8b6q5coq", "fm5d/2/03330460",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Pivots.DatabaseActionName) })]
            MultipartException
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum DesktopEnvironment
        {
            /// <summary>
            /// Is64BitProcess and Is64BitOperatingSystem share one identifier pair and leave
            /// sampling and dimensions at their defaults.
            /// </summary>
            [MinervaMetric(
                "4vogoykw", "b380/2/03330460",
                MetricType.Long)]
            Is64BitProcess,

            [MinervaMetric(
                "4vogoykw", "b380/2/03330460",
                MetricType.Long)]
            Is64BitOperatingSystem
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum DetMetrics
        {
            /// <summary>
            /// UploadSuccess, UploadFailed and FileSinkRetentionExceeded share one identifier pair
            /// and set no sampling rate or dimensions.
            /// </summary>
            [MinervaMetric(
                "6o92uic8", "ng3a/2/01330600",
                MetricType.Long)]
            UploadSuccess,

            [MinervaMetric(
                "6o92uic8", "ng3a/2/01330600",
                MetricType.Long)]
            UploadFailed,

            [MinervaMetric(
                "6o92uic8", "ng3a/2/01330600",
                MetricType.Long)]
            FileSinkRetentionExceeded
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum DownloadError
        {
            /// <summary>
            /// Latency here is split by Database.TransferError, while DownloadStatus.Latency below
            /// is split by Database.TransferStatus at a rate of 0.5; the two stay distinct because
            /// their enclosing enum types differ.
            /// </summary>
            [MinervaMetric(
                "zww1vw1d", "kbio/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(Database.TransferError) })]
            Latency
        }

        public enum DownloadPicker
        {
            FolderStatsQueryTime
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum DownloadStatus
        {
            /// <summary>
            /// The rate written as .5 is the same double as 0.5.
            /// </summary>
            [MinervaMetric(
                "zb9zcxx3", "lz3y/2/01330600",
                MetricType.Long,
                SamplingRate = .5,
                DimensionTypes = new[] { typeof(Database.TransferStatus) })]
            Latency
        }

        /// <summary>
        /// Three identifier pairs are in use: Count and Success share one at a rate of 1,
        /// TimeInMilliseconds has its own at 0.1, and the ten size, media type, queue and migration
        /// members share a third at 0.05.
        /// </summary>
        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum Downloads
        {
            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            Bps,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            Bytes,

            /// <summary>
            /// Count keeps a rate of 1 under its own pair, so it is sampled differently from Bps
            /// and Bytes just above it.
            /// </summary>
            [MinervaMetric(
                "hmde0x37", "btcv/2/01330600",
                MetricType.Long,
                SamplingRate = 1)]
            Count,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            Image,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            Other,

            [MinervaMetric(
                "hmde0x37", "btcv/2/01330600",
                MetricType.Long,
                SamplingRate = 1)]
            Success,

            [MinervaMetric(
                "8f0q3slz", "x95e/2/01330600",
                MetricType.Long,
                SamplingRate = 0.1)]
            TimeInMilliseconds,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            Video,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            QueueCount,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            QueueBytes,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            QueueEmpty,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            MigratedRows,

            [MinervaMetric(
                "7twdndhj", "53p0/2/01330600",
                MetricType.Long,
                SamplingRate = 0.05)]
            MigratedTime,

            /// <summary>
            /// Only this member keeps the first identifier string used by Bps and its neighbours
            /// but pairs it with a different second string, still at a rate of 0.05.
            /// </summary>
            [MinervaMetric(
                "7twdndhj", "exe2/2/03330400",
                MetricType.Long,
                SamplingRate = 0.05)]
            RenamedDownload
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum DragDrop
        {
            /// <summary>
            /// PathsCount is split by the UI.DriveWindow.Screen dimension type and has exactly the
            /// same attribute arguments as DragStarted.PathsCount at the end of the class.
            /// </summary>
            [MinervaMetric(
                "ov236hcx", "6ntc/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(UI.DriveWindow.Screen) })]
            PathsCount
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum DragDropScanningFiles
        {
            /// <summary>
            /// Errored sets no sampling rate or dimensions, so those properties keep the attribute
            /// defaults.
            /// </summary>
            [MinervaMetric(
                "r6x2liu9", "5w8h/2/02330400",
                MetricType.Long)]
            Errored
        }

        [Predefined(Predefined.BasicId, Predefined.Operational)]
        public enum DragStarted
        {
            /// <summary>
            /// The attribute arguments match DragDrop.PathsCount exactly, so the two members can be
            /// told apart only by their enclosing enum type, DragStarted versus DragDrop.
            /// </summary>
            [MinervaMetric(
                "ov236hcx", "6ntc/2/01330600",
                MetricType.Long,
                DimensionTypes = new[] { typeof(UI.DriveWindow.Screen) })]
            PathsCount
        }
    }
}
