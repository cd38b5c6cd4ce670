/*
 * Declares the catalogue of health and usage metrics the client can report, as nested enums in a
 * static class, with one enum per area such as sign-in, backup uploads, change detection and
 * main-window interaction. Each enum member carries a MinervaMetric attribute that gives two
 * identifier strings, a metric kind (Long on every member here), and optionally a sampling rate
 * and the dimension types that break the reported value down. Each enum carries a Predefined
 * attribute listing the groups it belongs to. The private constants at the top are the sampling
 * rates these attributes name, so changing one constant changes every member that refers to it.
 * The file holds no methods and no state; whatever reads these attributes is what turns a member
 * into a report.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using static Amazon.CloudDrive.Pivots;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public static partial class HealthMetrics
    {
        // We want a sample rate of 1 (100% of events) for critical metrics. This is a hard coded default for logical clarity.
        private const double DefaultSampleRate_Crit = 1.0;

        // We want a sample rate of 0.1 (10% of events) for non-critical metrics. This is a hard coded default for logical clarity.
        private const double DefaultSampleRate_NonCrit = 0.10;

        // We want a sample rate of 0.05 (5% of events) for non-critical metrics. This is a hard coded default for logical clarity.
        private const double DefaultSampleRate_Misc = 0.05;

        /// <summary>
        /// Metrics that are listing customer behavior, in the pipeline, or a central part of our technical objectives will be sampled at a 1% rate.  
        /// These things are important, but emitted so frequently we need to send less than 100%
        /// and when we do send we will emit a number representing the actual rate we send, so we can calculate the percentages from it.
        /// </summary>
        private const double SamplingRateBusinessMetricEmitted = 0.01;

        /// <summary>
        /// The requirement reads: "the backup status events must have a sampling rate less than 1".  
        /// This constant has a value of 0.5 in response to that. We discussed and decided 0.5 was good.
        /// </summary>
        private const double BackupStatusSamplingRate = 0.5;

        /// <summary>
        /// The requirement reads: "the upload status events must have a sampling rate less than 1". This constant has a value of 0.5 in response to that. We discussed and decided 0.5 was good.
        /// </summary>
        private const double UploadStatusSamplingRate = 0.5;

        /// <summary>
        /// The requirement reads: "the download status events must have a sampling rate less than 1". This constant has a value of 0.5 in response to that. We discussed and decided 0.5 was good.
        /// </summary>
        private const double DownloadStatusSamplingRate = 0.5;

        /// <summary>
        /// 25%.
        /// </summary>
        private const double TwentyFivePercentSamplingRate = 0.25;

        /// <summary>
        /// All five account states report under one identifier pair and set no sampling rate, so
        /// they get whatever rate the attribute applies when none is given. Only the member name
        /// separates None, Active, DeleteInProgress, Error and Locked, so renaming a member changes
        /// what is reported.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum AccountStatus
        {
            // ==============================
            // HEALTH EVENTS
            // ==============================

            [MinervaMetric("hc2wztnu", "y5v7/2/03330400", MetricType.Long)]
            None,
            [MinervaMetric("hc2wztnu", "y5v7/2/03330400", MetricType.Long)]
            Active,
            [MinervaMetric("hc2wztnu", "y5v7/2/03330400", MetricType.Long)]
            DeleteInProgress,
            [MinervaMetric("hc2wztnu", "y5v7/2/03330400", MetricType.Long)]
            Error,
            [MinervaMetric("hc2wztnu", "y5v7/2/03330400", MetricType.Long)]
            Locked
        }

        /// <summary>
        /// The 18 members use two identifier pairs, and within this enum the pair and the rate
        /// always go together. Twelve sign-in, profile, cookie and device members use the first
        /// pair at DefaultSampleRate_Crit (1.0). Six token-handling members use the second pair at
        /// DefaultSampleRate_NonCrit (0.10): GetScopedAccessToken, RefreshAccessToken and the
        /// UseExisting and Vended members. For example, 1,000 RefreshAccessToken events yield about
        /// 100 reports, while 1,000 SignInAttempt events yield all 1,000. A new member should copy
        /// both the pair and the rate from a neighbour of the same kind.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum AmazonAuth
        {
            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            DeregisterDevice,

            [MinervaMetric("ygtu64nb", "kwm7/2/01330600", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            GetScopedAccessToken,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            GetUserProfile,

            /// <summary>
            /// GetUserProfileError uses the same pair and rate as GetUserProfile, so profile
            /// successes and errors are sampled alike and their counts stay directly comparable.
            /// </summary>
            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            GetUserProfileError,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            GetWebsiteCookie,

            [MinervaMetric("ygtu64nb", "kwm7/2/01330600", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            RefreshAccessToken,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            RegisterDevice,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            SignInSuccess,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            ShowAuthPortalCancel,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            ShowAuthPortalDisplay,

            /// <summary>
            /// SignInAttempt, SignInSuccess, SignInFailed and SignInEmptyResponse all report at
            /// 1.0, so every attempt and every outcome counts. The attempts can then be matched
            /// against the outcomes without scaling.
            /// </summary>
            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            SignInAttempt,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            SignInEmptyResponse,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            SignInFailed,

            [MinervaMetric("q20ih26f", "ptp9/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_Crit)]
            SignOutSuccess,

            /// <summary>
            /// The two UseExisting members and the two Vended members share RefreshAccessToken's
            /// 10% rate. Counts read from them must be scaled by ten to estimate the true totals.
            /// </summary>
            [MinervaMetric("ygtu64nb", "kwm7/2/01330600", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            UseExistingAccessToken,

            [MinervaMetric("ygtu64nb", "kwm7/2/01330600", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            UseExistingRefreshToken,

            [MinervaMetric("ygtu64nb", "kwm7/2/01330600", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            VendedExpiredAccessToken,

            [MinervaMetric("ygtu64nb", "kwm7/2/01330600", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            VendedNoValueAccessToken
        }

        // ======================================================
        // Informational Events
        // ======================================================

        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum App
        {
            /// <summary>
            /// Launched and Exited have identical attributes and no explicit rate, which keeps them
            /// at the same rate so their counts remain comparable.
            /// </summary>
            [MinervaMetric("j5otq4v3", "hszf/2/03330400", MetricType.Long)]
            Launched,

            [MinervaMetric("j5otq4v3", "hszf/2/03330400", MetricType.Long)]
            Exited
        }

        /// <summary>
        /// The single member uses the same identifier pair as the AutoStartRegistry members below,
        /// so shutdown failures and registry events report under one pair and are told apart by
        /// member name.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum AppShutdownReliability
        {
            [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
            WorkersStopThrewException
        }

        /// <summary>
        /// The five registry members share one pair with no explicit rate. Detection of an exe or
        /// dll path and the migration outcome are separate members, so each is counted
        /// independently.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum AutoStartRegistry
        {
            [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
            FailedToOpenKey,

            [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
            ExePathDetected,

            [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
            DllPathDetected,

            [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
            MigrationSuccess,

            [MinervaMetric("0nc9ezx1", "jpi3/2/02330460", MetricType.Long)]
            MigrationFailure
        }

        /// <summary>
        /// Latency here is broken down by TransferError and sets no rate. BackupStatus.Latency
        /// below uses other identifiers, the TransferStatus dimension and a 0.5 rate. The two share
        /// a member name but are distinct enum values, so they report separately.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum BackupError
        {
            // ==================================
            // Timing Events
            // ==================================

            [MinervaMetric("4ob0zdjw", "h75j/2/01330600", MetricType.Long, DimensionTypes = [typeof(TransferError)])]
            Latency
        }

        /// <summary>
        /// The quick-scan and deep-scan members pair up for detected, ignored and no-change
        /// results, while QuickScanOutOfSyncContent and DeepScanMd5Mismatch have no counterpart.
        /// Only the four ChangesDetected and ChangesIgnored members attach ChangeIndicator, and
        /// they do so through the attribute's Dimensions property. NoChanges, OutOfSyncContent,
        /// Md5Mismatch and InvalidOrMissingIndicators therefore report without a per-indicator
        /// breakdown.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum BackupFileChangeDetector
        {
            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long)]
            InvalidOrMissingIndicators,

            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long, Dimensions = [typeof(ChangeIndicator)])]
            QuickScanChangesDetected,

            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long, Dimensions = [typeof(ChangeIndicator)])]
            QuickScanChangesIgnored,

            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long)]
            QuickScanNoChanges,

            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long)]
            QuickScanOutOfSyncContent,

            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long, Dimensions = [typeof(ChangeIndicator)])]
            DeepScanChangesDetected,

            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long, Dimensions = [typeof(ChangeIndicator)])]
            DeepScanChangesIgnored,

            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long)]
            DeepScanNoChanges,

            [MinervaMetric("50o9cmr5", "67wg/2/01330600", MetricType.Long)]
            DeepScanMd5Mismatch
        }

        /// <summary>
        /// Summary on backup.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum BackupMetrics
        {
            /// <summary>
            /// BackupComplete is fixed at 0 and the other members follow in declaration order, so
            /// TotalCountOnDevice is 1 and BackupCountManual is 6. Inserting or reordering members
            /// shifts these numbers for anything that stores or compares the numeric value. All
            /// seven share one identifier pair and the same two dimensions, BackupSessionEventType
            /// and MediaType. The Total and Backup counts are each split into on-device, auto-save
            /// and manual.
            /// </summary>
            [MinervaMetric(
                "51qkumkr", "gpfu/2/01330600", MetricType.Long,
                DimensionTypes = [typeof(BackupSessionEventType), typeof(Pivots.MediaType)])]
            BackupComplete = 0,

            [MinervaMetric(
                "51qkumkr", "gpfu/2/01330600", MetricType.Long,
                DimensionTypes = [typeof(BackupSessionEventType), typeof(Pivots.MediaType)])]
            TotalCountOnDevice,

            [MinervaMetric(
                "51qkumkr", "gpfu/2/01330600", MetricType.Long,
                DimensionTypes = [typeof(BackupSessionEventType), typeof(Pivots.MediaType)])]
            TotalCountAutoSave,

            [MinervaMetric(
                "51qkumkr", "gpfu/2/01330600", MetricType.Long,
                DimensionTypes = [typeof(BackupSessionEventType), typeof(Pivots.MediaType)])]
            TotalCountManual,

            [MinervaMetric(
                "51qkumkr", "gpfu/2/01330600", MetricType.Long,
                DimensionTypes = [typeof(BackupSessionEventType), typeof(Pivots.MediaType)])]
            BackupCountOnDevice,

            [MinervaMetric(
                "51qkumkr", "gpfu/2/01330600", MetricType.Long,
                DimensionTypes = [typeof(BackupSessionEventType), typeof(Pivots.MediaType)])]
            BackupCountAutoSave,

            [MinervaMetric(
                "51qkumkr", "gpfu/2/01330600", MetricType.Long,
                DimensionTypes = [typeof(BackupSessionEventType), typeof(Pivots.MediaType)])]
            BackupCountManual
        }

        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum BackupStatus
        {
            /// <summary>
            /// Latency is sampled at BackupStatusSamplingRate (0.5) and broken down by
            /// TransferStatus, so 1,000 transfer latencies yield about 500 reports, each carrying
            /// its status.
            /// </summary>
            [MinervaMetric(
                "h3jdcugo", "kw8p/2/01330600", MetricType.Long, SamplingRate = BackupStatusSamplingRate,
                DimensionTypes = [typeof(TransferStatus)])]
            Latency
        }

        /// <summary>
        /// The two view counts and the two display-mode switch counts share one pair with no
        /// explicit rate. DrillDown and FlatList are told apart from DisplayModeSwitchDrillDown and
        /// DisplayModeSwitchFlatList only by member name.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum BackupTab
        {
            // ==============================
            // COUNTS
            // ==============================

            [MinervaMetric("e2b3zddz", "9asx/2/02330460", MetricType.Long)]
            DrillDown,

            [MinervaMetric("e2b3zddz", "9asx/2/02330460", MetricType.Long)]
            FlatList,

            // ===============
            // DISPLAY MODE TOGGLES
            // ===============

            [MinervaMetric("e2b3zddz", "9asx/2/02330460", MetricType.Long)]
            DisplayModeSwitchDrillDown,

            [MinervaMetric("e2b3zddz", "9asx/2/02330460", MetricType.Long)]
            DisplayModeSwitchFlatList
        }

        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum BackupUploads
        {
            /// <summary>
            /// The 16 members span three identifier pairs, and each pair has its own rate. The
            /// seven volume and media members, from Bps through Video, sit at
            /// DefaultSampleRate_Misc (0.05), so 200 Video uploads yield about 10 reports. Count,
            /// Failure and Success sit at 1.0. The six timing and retry members sit at 0.10.
            /// </summary>
            [MinervaMetric(
                "sdx7x03l", "o5nb/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Misc,
                DimensionTypes = [typeof(FileSize)])]
            Bps,

            [MinervaMetric(
                "sdx7x03l", "o5nb/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Misc,
                DimensionTypes = [typeof(FileSize)])]
            Bytes,

            /// <summary>
            /// Count, Success and Failure are the only members in this enum sampled at 1.0, so
            /// every upload outcome is reported. Failure alone among the three omits the FileSize
            /// dimension, so failures cannot be split by size.
            /// </summary>
            [MinervaMetric(
                "u711987r", "4ivh/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Crit,
                DimensionTypes = [typeof(FileSize)])]
            Count,

            [MinervaMetric(
                "u711987r", "4ivh/2/02330400", MetricType.Long,
                SamplingRate = DefaultSampleRate_Crit)]
            Failure,

            [MinervaMetric(
                "sdx7x03l", "o5nb/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Misc,
                DimensionTypes = [typeof(FileSize)])]
            Image,

            [MinervaMetric(
                "sdx7x03l", "o5nb/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Misc,
                DimensionTypes = [typeof(FileSize)])]
            Other,

            [MinervaMetric(
                "sdx7x03l", "o5nb/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Misc,
                DimensionTypes = [typeof(FileSize)])]
            OverFiveGigaByteVideoFileCount,

            [MinervaMetric(
                "sdx7x03l", "o5nb/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Misc,
                DimensionTypes = [typeof(FileSize)])]
            ReAddSkippedRecords,

            /// <summary>
            /// The 0.10 pair mixes members with and without FileSize. Retries, Skipped and
            /// TimeSinceDiscoveredToUpload report unsplit, while TimeInMilliseconds,
            /// TransmittedBytes and ZeroByteFileCount add the size breakdown.
            /// </summary>
            [MinervaMetric(
                "1ncajh27", "i0ge/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            Retries,

            [MinervaMetric(
                "1ncajh27", "i0ge/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            Skipped,

            [MinervaMetric(
                "u711987r", "4ivh/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Crit,
                DimensionTypes = [typeof(FileSize)])]
            Success,

            [MinervaMetric(
                "1ncajh27", "i0ge/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit,
                DimensionTypes = [typeof(FileSize)])]
            TimeInMilliseconds,

            [MinervaMetric(
                "1ncajh27", "i0ge/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit)]
            TimeSinceDiscoveredToUpload,

            [MinervaMetric(
                "1ncajh27", "i0ge/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit,
                DimensionTypes = [typeof(FileSize)])]
            TransmittedBytes,

            [MinervaMetric(
                "sdx7x03l", "o5nb/2/02330400", MetricType.Long, SamplingRate = DefaultSampleRate_Misc,
                DimensionTypes = [typeof(FileSize)])]
            Video,

            [MinervaMetric(
                "1ncajh27", "i0ge/2/02330460", MetricType.Long, SamplingRate = DefaultSampleRate_NonCrit,
                DimensionTypes = [typeof(FileSize)])]
            ZeroByteFileCount
        }

        /// <summary>
        /// The two call-to-action clicks share one pair with no explicit rate, so they are counted
        /// at the same rate and can be compared.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum CallToAction
        {
            [MinervaMetric("w5g0b34a", "o2a7/2/01330600", MetricType.Long)]
            StartBackup,

            [MinervaMetric("w5g0b34a", "o2a7/2/01330600", MetricType.Long)]
            RetryErrored
        }

        /// <summary>
        /// Every member shares one identifier pair with no explicit rate. Only IntervalOption and
        /// Screen add a dimension, each naming a type that has the same name as the member. Those
        /// types are written with their qualifier, Pivots or the DriveWindow namespace.
        /// </summary>
        [Predefined(Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage)]
        public enum CXSimplification
        {
            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            InitializeMainView,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            ClickHeaderUploadButton,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            ClickHeaderDownloadButton,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            ClickHeaderOpenPhotosOnWebButton,

            [MinervaMetric(
                "e9zjfjwt", "251k/2/03330460", MetricType.Long, DimensionTypes = [typeof(Pivots.IntervalOption)])]
            IntervalOption,

            [MinervaMetric(
                "e9zjfjwt", "251k/2/03330460", MetricType.Long, DimensionTypes = [typeof(Amazon.CloudDrive.UI.DriveWindow.Screen)])]
            Screen,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            ClickSelectBackupItem,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            ClickDetailTableItem,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            ClickOpenLocalItem,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            ClickBreadcrumbNavigationItem,

            /// <summary>
            /// Backup creation is counted per entry point: through the add-backup flow here and
            /// through drag and drop further down, with edits counted separately between them.
            /// </summary>
            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            BackupCreatedUsingAddBackup,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            BackupEdited,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            BackupCreatedUsingDragDrop,

            /// <summary>
            /// SettingsSet and SettingsChanged are separate members, so the two counts are reported
            /// under their own names rather than combined.
            /// </summary>
            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            SettingsSet,

            [MinervaMetric("e9zjfjwt", "251k/2/03330460", MetricType.Long)]
            SettingsChanged
        }

        /// <summary>
        /// This is the only enum in the file listed under a third group, PerformanceInsights, in
        /// addition to the two groups every other enum names. Its two launch-time members share one
        /// pair with no explicit rate and are split by first-time versus existing user.
        /// </summary>
        [Predefined(
            Predefined.HealthSharedMetricsBackup, Predefined.HealthSharedMetricsPackage,
            Predefined.PerformanceInsights)]
        public enum ClientPerformance
        {
            // XOP launch times
            [MinervaMetric("4fqdmwn3", "x3fz/2/02330460", MetricType.Long)]
            WindowLaunchedTimeInSecondsFirstTimeUser,

            [MinervaMetric("4fqdmwn3", "x3fz/2/02330460", MetricType.Long)]
            WindowLaunchedTimeInSecondsExistingUser
        }
    }
}
