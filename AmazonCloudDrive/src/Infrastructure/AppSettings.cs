/*
 * Exposes typed tuning values, each read from the settings database through AutoGet on every
 * access, with the argument supplied in code and nothing cached here. Some are derived from other
 * settings or from the machine, such as queue and connection counts from the processor count, a
 * byte budget from physical memory, and queue timeouts from transfer timeouts. Changing one stored
 * setting therefore moves the values built on it. The constructor takes a required database,
 * creates the change subject, then registers the database with the inherited watcher. When the
 * watcher reports a change, WatcherChangedAction publishes this instance on Changed before running
 * the base behavior.
 */
using System;
using Amazon.CloudDrive.Database;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Services.Weblab.Model;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Foundation;
using System.Reactive.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// The watcher plumbing comes from ReloadSettingsOnChange. This class adds only the Changed
    /// stream and the setting getters, and no getter keeps a value of its own between reads.
    /// </summary>
    public class AppSettings : ReloadSettingsOnChange, IAppSettings
    {
        public const string SettingsFile = "app-settings.json";

        /// <summary>
        /// The sole source of every setting value. It is also the object handed to SetupWatcher, so
        /// the same database is both read and watched.
        /// </summary>
        private readonly ISettingsDatabase _db;
        /// <summary>
        /// Created once per instance and never completed here, so subscribers stay attached for the
        /// object's lifetime. Changed exposes it, and WatcherChangedAction pushes into it.
        /// </summary>
        private readonly Subject<IAppSettings> _changed;
        /// <summary>
        /// One shared empty array reused as the argument for DeprecatedMarketplaceIds, so reading
        /// that setting does not build a new empty collection each time.
        /// </summary>
        private static readonly IEnumerable<string> EmptyListOfStrings = Array.Empty<string>();

        public AppSettings([NotNull] ISettingsDatabase db)
        {
            // A null database fails here at construction instead of at the first setting read,
            // since every getter dereferences _db.
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _changed = new Subject<IAppSettings>();
            // Must run after _changed is assigned. WatcherChangedAction calls _changed.OnNext, so
            // a change reported while the watcher is being set up would otherwise reach a null
            // subject.
            SetupWatcher(_db);
        }

        /// <summary>
        /// Declared with new so Reload is callable as a public member of this type. It hides rather
        /// than overrides, so a call through a ReloadSettingsOnChange reference binds to the base
        /// member directly.
        /// </summary>
        public new void Reload() => base.Reload();
        /// <summary>
        /// Returned as IObservable so consumers can subscribe but cannot push values into the
        /// underlying Subject.
        /// </summary>
        public IObservable<IAppSettings> Changed => _changed;

        public int AutoSaveSchedulePollIntervalInSeconds => _db.AutoGet(60);

        public int ScheduleWorkerMaxEnumeratingThreads => _db.AutoGet(4);
        public int DatabaseWriteLockTimeoutInSeconds => _db.AutoGet(600);
        public int DatabaseOptimizeIntervalInSeconds => _db.AutoGet(3600);

        public int SyncPollIntervalInSeconds => _db.AutoGet(60);
        public int SyncMaxQueues => _db.AutoGet(20);

        public int FileStreamUploadBuffer => _db.AutoGet(Convert.ToInt32(64*Constants.KiloByte));
        public int FileStreamDownloadBuffer => _db.AutoGet(Convert.ToInt32(64*Constants.KiloByte));

        public int FolderStatusUpdateIntervalInSeconds => _db.AutoGet(30);
        public int FileSystemDatabaseMaxInsertSize => _db.AutoGet(990);

        public int FolderScannerRescanIntervalInSeconds => _db.AutoGet(86400);

        public int BackupScannerCheckIntervalInHours => _db.AutoGet(24);
        public int BackupScanIntervalInHours => _db.AutoGet(336);
        public int BackupDeepScanIntervalInHours => _db.AutoGet(168);
        public int NonBusinessHoursOffsetInHours => _db.AutoGet(19);
        public int FileScannerMaxQueues => _db.AutoGet(12);
        public int SyncReconciliationPollIntervalInSeconds => _db.AutoGet(30);
        public int FileScannerPollIntervalInSeconds => _db.AutoGet(30);

        public int KillMessageShowTimeInSeconds => _db.AutoGet(30);
        public int CloudDriveAccountRefreshTimeInSeconds => _db.AutoGet(86400);
        public int CloudDriveEndpointsCacheAgeInSeconds => _db.AutoGet(604800);
        public int CloudDriveEndpointsRetries => _db.AutoGet(10);
        public int CloudDriveEndpointsBetweenRetriesInSeconds => _db.AutoGet(60);

        /// <summary>
        /// Ceiling for the in-memory byte budget computed below. The long type lets these byte
        /// counts exceed int range.
        /// </summary>
        public long CloudDriveGetChangesDatabaseMaxBytesStoredInMemory => _db.AutoGet(Constants.KiloByte*Constants.MegaByte*2);
        /// <summary>
        /// Floor of the same budget. If it is ever set above the ceiling, the floor wins, because
        /// Math.Max is applied last.
        /// </summary>
        public long CloudDriveGetChangesDatabaseMinBytesStoredInMemory => _db.AutoGet(Constants.MegaByte*200);
        /// <summary>
        /// The float literal makes AutoGet infer float. 0.125 is exact in binary, so widening it to
        /// the double property loses nothing.
        /// </summary>
        public double CloudDriveGetChangeDatabaseSystemMemoryUsageFactor => _db.AutoGet(0.125f);
        public int CloudPickerNodeSizingTimeoutInMilliseconds => _db.AutoGet(1000);

        /// <summary>
        /// The budget is physical memory times the factor, clamped between the floor and ceiling
        /// above. Each of those three is read through its own property, so overriding them reshapes
        /// this value, and physical memory is queried on every read. With the 0.125 factor, 8 GiB
        /// of RAM gives 1 GiB, which stays inside the range; 1 GiB gives 128 MiB, which is raised
        /// to the floor; 32 GiB gives 4 GiB, which is cut to the ceiling. The double product is
        /// truncated toward zero by the long cast.
        /// </summary>
        public long CloudDriveGetChangesDatabaseBytesStoredInMemory => _db.AutoGet(
            Math.Max(
                Math.Min((long)(NSProcessInfo.ProcessInfo.PhysicalMemory * CloudDriveGetChangeDatabaseSystemMemoryUsageFactor), 
                    CloudDriveGetChangesDatabaseMaxBytesStoredInMemory),
                CloudDriveGetChangesDatabaseMinBytesStoredInMemory
            ));

        public long CloudDriveGetChangesCheckpointMaxSizeInBytes => _db.AutoGet(Constants.MegaByte*999);
        public int CloudDriveGetChangesTimeInSeconds => _db.AutoGet(1800);

        /// <summary>
        /// Both intervals are 30*60 = 1800 seconds, thirty minutes.
        /// </summary>
        public int GetChangesSyncEnabledTimeInSeconds => _db.AutoGet(30 * 60);
        public int GetChangesSyncDisabledTimeInSeconds => _db.AutoGet(30 * 60);

        public int CloudDriveGetChangesNotificationThrottleInSeconds => _db.AutoGet(10);
        public int WorkerManagerCleanupTimeInSeconds => _db.AutoGet(30);

        public int CloudDriveServiceDownloadMinTransferBytesPerSecond => _db.AutoGet(500);
        public int MaxConsecutiveSlowDownloadEvents => _db.AutoGet(5);
        public int CloudDriveServiceGetChangesLimitSize => _db.AutoGet(200);
        public int CloudDriveServiceUploadNetworkBuffer => _db.AutoGet(Convert.ToInt32(4*Constants.KiloByte));
        public int CloudDriveServiceUploadTimeoutInSeconds => _db.AutoGet(120);
        public int CloudDriveServiceUploadMinTransferBytesPerSecond => _db.AutoGet(500);
        public int MaxConsecutiveSlowUploadEvents => _db.AutoGet(5);
        public int CloudDriveServiceDownloadNetworkBuffer => _db.AutoGet(Convert.ToInt32(4*Constants.KiloByte));
        public int CloudDriveServiceDownloadTimeoutInSeconds => _db.AutoGet(120);

        public int NetworkAvailabilityCheckTimeInSeconds => _db.AutoGet(300);
        public int NetworkThrottlingMaxSleepTimeInSeconds => _db.AutoGet(32);
        public int NetworkThrottlingMaxUploadTransferKiloBytesPerSecond => _db.AutoGet(0);
        public int NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond => _db.AutoGet(0);
        public int DisconnectedNetworkAvailabilityCheckTimeInSeconds => _db.AutoGet(30);

        public int CloudDriveServiceRetries => _db.AutoGet(5);
        /// <summary>
        /// The explicit double type argument keeps AutoGet working in double; a bare 2 would make
        /// it infer int. The same pattern is used for the other back-off factors and per-core
        /// factors.
        /// </summary>
        public double CloudDriveServiceBackOffFactor => _db.AutoGet<double>(2);
        public int CloudDriveServiceMaxBackOffInSeconds => _db.AutoGet(180);
        public int CloudDriveNetworkTimeoutInSeconds => _db.AutoGet(1);

        public int PandaServiceMaxBackOffInSeconds => _db.AutoGet(60);
        public double PandaServiceBackOffFactor => _db.AutoGet<double>(2);
        public int PandaServiceRetries => _db.AutoGet(5);
        public int PandaNetworkTimeoutInSeconds => _db.AutoGet(1);

        public int AccessTokenTimeBetweenRetriesInSeconds => _db.AutoGet(15);
        public int AccessTokenMaxRetries => _db.AutoGet(5);

        public int WorkerMaxRestarts => _db.AutoGet(5);
        public int WorkerMaxRestartsWindowInSeconds => _db.AutoGet(15);


        public int CustomerSettingsMaxSupportedDownloadQueues => _db.AutoGet(8);
        public int CustomerSettingsMinSupportedDownloadQueues => _db.AutoGet(1);
        public bool IgnoreCustomerSettingsDownloadQueuesSetting => _db.AutoGet(false);
        public int DownloadMaxQueues => _db.AutoGet(4);
        /// <summary>
        /// The queue count is processor count times the per-core factor, capped by
        /// DownloadMaxQueues and never below 1. The arithmetic runs in double, and Convert.ToInt32
        /// rounds halves to even. With factor 1, 8 cores give min(4, 8) = 4 and 2 cores give 2.
        /// With factor 0.5, 3 cores give 1.5, which rounds to 2, and 5 cores give 2.5, which also
        /// rounds to 2.
        /// </summary>
        public int DownloadQueues => _db.AutoGet(Convert.ToInt32(Math.Max(1,
                                             Math.Min(DownloadMaxQueues,
                                                 Environment.ProcessorCount*MaxNumberOfQueuesPerProcessorCore))));
        public int DownloadDelayInSeconds => _db.AutoGet(0);
        public long ParallelDownloadMinPartSizeInBytes => _db.AutoGet(Constants.MegaByte * 250); //Don't include overhead bytes here to avoid breaking sharding
        public int ParallelDownloadMaxParts => _db.AutoGet(4);
        public int ManualDownloadMaxRetries => _db.AutoGet(5);
        public int ManualDownloadPollIntervalInSeconds => _db.AutoGet(15);
        /// <summary>
        /// The stored download timeout plus a 30 second margin, 120 + 30 = 150 with the value
        /// above. Changing that timeout moves this one too, because it is read through its
        /// property.
        /// </summary>
        public int ManualDownloadQueueTimeoutInSeconds => _db.AutoGet(CloudDriveServiceDownloadTimeoutInSeconds + 30);
        /// <summary>
        /// The same 30 second margin on the upload timeout, giving 150 with the value above.
        /// </summary>
        public int ManualUploadQueueTimeoutInSeconds => _db.AutoGet(CloudDriveServiceUploadTimeoutInSeconds + 30);
        public int SyncEngineQueueTimeoutInSeconds => _db.AutoGet(120);

        public int TransferMetricsMetricsMaxCount => _db.AutoGet(1000);
        public int TransferMetricsMaxWindowInSeconds => _db.AutoGet(3600);

        public int CustomerSettingsMaxSupportedUploadQueues => _db.AutoGet(8);
        public int CustomerSettingsMinSupportedUploadQueues => _db.AutoGet(1);
        public bool IgnoreCustomerSettingsUploadQueuesSetting => _db.AutoGet(false);
        /// <summary>
        /// 50000 megabytes expressed in bytes, held in a long.
        /// </summary>
        public long CloudDriveServiceUploadMaxFileSizeInBytes => _db.AutoGet(50000*Constants.MegaByte);
        /// <summary>
        /// The same clamp as DownloadQueues, but against UploadMaxQueues. UploadMaxQueues is
        /// declared further down, which does not matter because every getter is evaluated only when
        /// read.
        /// </summary>
        public int UploadQueues => _db.AutoGet(Convert.ToInt32(Math.Max(1,
                                           Math.Min(UploadMaxQueues,
                                               Environment.ProcessorCount*MaxNumberOfQueuesPerProcessorCore))));

        public int UploadDelayInSeconds => _db.AutoGet(0);
        public int UploadMaxQueues => _db.AutoGet(4);
        public int ManualUploadMaxRetries => _db.AutoGet(5);
        public int ManualUploadPollIntervalInSeconds => _db.AutoGet(15);
        public int SessionPingTimeInSeconds => _db.AutoGet(5*60);
        public int SyncSessionPingTimeInSeconds => _db.AutoGet(60*60);

        public int SettingsRefreshTimeInSeconds => _db.AutoGet(3600);
        public int DefaultAutoUpdateAfterTimeInSeconds => _db.AutoGet(1800);
        /// <summary>
        /// 1*24*60*60 = 86400 seconds, one day.
        /// </summary>
        public int NotifyOverQuotaAfterTimeInSeconds => _db.AutoGet(1*24*60*60);

        /// <summary>
        /// The per-core factor shared by both queue-count formulas above. A fractional value goes
        /// through the half-to-even rounding described there.
        /// </summary>
        public double MaxNumberOfQueuesPerProcessorCore => _db.AutoGet<double>(1);
        public double MaxNumberOfNetworkConnectionsPerProcessorCore => _db.AutoGet<double>(12);
        /// <summary>
        /// Processor count times the per-core connection factor, with a floor of 2. With factor 12,
        /// 4 cores give 48. A factor low enough to give less than 2 is lifted to 2 before
        /// Convert.ToInt32 rounds.
        /// </summary>
        public int MaxNumberOfConcurrentNetworkConnections => _db.AutoGet(Convert.ToInt32(Math.Max(2, Environment.ProcessorCount*MaxNumberOfNetworkConnectionsPerProcessorCore)));
        public int MaxNumberOfServicePoints => _db.AutoGet(0);
        public int MaxIdleTimeOfServicePointsInMilliseconds => _db.AutoGet(10000); //10 seconds

        public int StatusWindowStatisticsRefreshTimeInSeconds => _db.AutoGet(10);

        public long ResumableUploadsMinSizeInBytes => _db.AutoGet(Constants.MegaByte*50);
        public bool ResumableUploadsEnabled => _db.AutoGet(true);
        /// <summary>
        /// 2*60 = 120 seconds here; the completing limit on the next line is 24*60*60 = 86400
        /// seconds, a full day.
        /// </summary>
        public int ResumableMaxRetryLaterTimeInSeconeds => _db.AutoGet(2*60);
        public int ResumableMaxCompletingTimeInSeconds => _db.AutoGet(24*60*60);

        /// <summary>
        /// All three report intervals are 10*60 = 600 seconds, ten minutes.
        /// </summary>
        public int SendCrashLogsTimeInSeconds => _db.AutoGet(10*60);
        public int SendPmetLogsTimeInSeconds => _db.AutoGet(10*60);
        public int SendBusinessMetricsTimeInSeconds => _db.AutoGet(10*60);

        public int SushiMaxRetryAttempts => _db.AutoGet(3);

        public int SendUserLogsTimeInSeconds => _db.AutoGet(10*60);
        /// <summary>
        /// 10*24*60*60 = 864000 seconds, ten days.
        /// </summary>
        public int DeleteCrashLogsTimeInSeconds => _db.AutoGet(10*24*60*60);

        public int ServiceAvailabilityCheckTimeInSeconds => _db.AutoGet(300);
        public int ServiceUnavailabilityCheckTimeInSeconds => _db.AutoGet(30);
        public int WorkerRunLoopCheckInSeconds => _db.AutoGet(10);

        public int CustomerSettingsDefaultBandwidthRateInKiloBytesPerSecondIfThrottlingIsEnabled => _db.AutoGet(100);
        public int CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond => _db.AutoGet(1);
        public int CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond => _db.AutoGet(99999);

        public string MinimumSupportedWindowsVersion => _db.AutoGet("6.1.0.0");
        public string MinimumSupportedMacVersion => _db.AutoGet("10.10.0");

        public int CampaignWindowTimeoutInSeconds => _db.AutoGet(15);

        public int CloudDriveScannerRescanIntervalInSeconds => _db.AutoGet(3600);
        public int NotificationsNetworkTimeoutInSeconds => _db.AutoGet(1);
        public int NotificationsRequestTimeoutInSeconds => _db.AutoGet(30);
        public int NotificationsMaxBackOffInSeconds => _db.AutoGet(60);
        public double NotificationsBackOffFactor => _db.AutoGet<double>(2);
        public int NotificationsRetries => _db.AutoGet(5);
        public int NotificationsConnectionRefreshTimeInSeconds => _db.AutoGet(15 * 60);
        public int FileSyncSelectionCacheInvalidationInSeconds => _db.AutoGet(30 * 60);

        public bool NotificationsUseScopedAuthentication => _db.AutoGet(false);

        public int PushChangesServiceDedupeWindowInSeconds => _db.AutoGet(2);

        /// <summary>
        /// 6*60*60 = 21600 seconds, six hours, against a 1 second minimum and a factor of 2 on the
        /// following lines.
        /// </summary>
        public int SyncEngineOperationMaxBackOffInSeconds => _db.AutoGet(6 * 60 * 60);
        public int SyncEngineOperationMinBackOffInSeconds => _db.AutoGet(1);
        public double SyncEngineOperationBackOffFactor => _db.AutoGet<double>(2);
        public int SyncEngineOperationMinRetriesBeforeBackOff => _db.AutoGet(5);

        public int ResumableCompletionSyncMaxBackOffInSeconds => _db.AutoGet(1800);
        public int ResumableCompletionSyncMinBackOffInSeconds => _db.AutoGet(60);
        public int ResumableCompletionManualUploadMaxBackOffInSeconds => _db.AutoGet(300);
        public int ResumableCompletionManualUploadMinBackOffInSeconds => _db.AutoGet(60);
        public int ResumableCompletionMinRetriesBeforeBackOff => _db.AutoGet(-1);
        /// <summary>
        /// 12*60*60 = 43200 seconds, twelve hours.
        /// </summary>
        public int ResumableCompletionMaxTotalWaitTimeInSeconds => _db.AutoGet(12 * 60 * 60);

        public int MassDeletesNotificationWindowInSeconds => _db.AutoGet(30);
        public int MassDeletesThresholdForCurrentWindow => _db.AutoGet(200);
        public int WaitTimeBetweenMassDeletesNotificationsInSeconds => _db.AutoGet(60*60);

        public int FilesSyncRecordCacheMemoryLimitInMegaBytes => _db.AutoGet(5);
        /// <summary>
        /// Unlike the neighbouring settings, this interval is a string in hours:minutes:seconds
        /// form, thirty seconds here, so whoever reads it has to parse it.
        /// </summary>
        public string FilesSyncRecordCachePollingIntervalToEnforceMemoryLimit => _db.AutoGet("00:00:30");
        /// <summary>
        /// Held as a long although it counts seconds; 2*60 = 120.
        /// </summary>
        public long FilesSyncRecordCacheItemSlidingExpirationTimeInSeconds => _db.AutoGet(2 * 60);

        /// <summary>
        /// 15*24*60*60 = 1296000 seconds, fifteen days.
        /// </summary>
        public int NotifyForUpdateInSeconds => _db.AutoGet(15 * 24 * 60 * 60);

        public int BackupWatcherPollIntervalInSeconds => _db.AutoGet(30);

        public bool DefaultOnboardingDedupeChecked => _db.AutoGet(true);
        public bool DefaultPostOnboardingDedupeChecked => _db.AutoGet(false);
        /// <summary>
        /// For these enum-typed settings, AutoGet infers its type from the enum argument.
        /// </summary>
        public ContentFilter DefaultOnboardingContentFilter => _db.AutoGet(ContentFilter.PhotosAndVideo);
        public ContentFilter DefaultPostOnboardingContentFilter => _db.AutoGet(ContentFilter.PhotosAndVideo);
        public IntervalOption DefaultOnboardingIntervalOption => _db.AutoGet(IntervalOption.Immediate);
        public IntervalOption DefaultPostOnboardingIntervalOption => _db.AutoGet(IntervalOption.Immediate);

        public int PendingNodeNeedsCompletionMinRetriesBeforeBackoff => _db.AutoGet(0);
        public int PendingNodeNeedsCompletionMinBackoffInSeconds => _db.AutoGet(60);
        public int PendingNodeNeedsCompletionMaxBackoffInSeconds => _db.AutoGet(300);
        public int PendingNodeNeedsCompletionAbortRetryInSeconds => _db.AutoGet(3600);

        public double LowPriorityUploadDistributionFactor => _db.AutoGet<double>(0.25);

        public long FileSizeThreshold => _db.AutoGet(50 * Constants.MegaByte);

        public int UploadRecordsCacheMaxSize => _db.AutoGet(150);

        public double NearQuotaValueInPercent => _db.AutoGet<double>(90);
        /// <summary>
        /// 10 * 1024 cubed = 10737418240 bytes, computed in long so the product cannot overflow
        /// int. It is then widened to the double property type.
        /// </summary>
        public double NearQuotaValueInBytes => _db.AutoGet(10L * 1024L * 1024L * 1024L);

        public bool EnableRebrandWelcomeView => _db.AutoGet(false);

        public bool EnableReupdate => _db.AutoGet(true);

        public int ReupdateIntervalInHours => _db.AutoGet(168);

        public int EnumerationMetricReportingIntervalInSeconds => _db.AutoGet(5 * 60);

        public bool EnableDeploymentService => _db.AutoGet(false);

        public int AppPerformanceAggregationIntervalInSeconds => _db.AutoGet(1 * 60); //One minute

        public int AppPerformanceAggregationIntervalReportingCount => _db.AutoGet(5);

        /// <summary>
        /// Uses the shared empty array declared at the top of the class.
        /// </summary>
        public IEnumerable<string> DeprecatedMarketplaceIds => _db.AutoGet(EmptyListOfStrings);

        public int MaxCrashLogsToForceUploadOnStartup => _db.AutoGet(20);
        public bool EnableMqttTraceListener => _db.AutoGet(true);
        public string NotificationsEndpoint => _db.AutoGet("https://notifications.example/photoapp/v1/desktop/notifications");
        public int DelighterPollingIntervalInMinutes => _db.AutoGet(30);
        public int DelighterNotificationForceDisplayCount => _db.AutoGet(6);

        public int ThisDayNotificationWelcomeTextFadeTimeInSeconds => _db.AutoGet(3);
        public int ThisDayNotificationScrollTimeInSeconds => _db.AutoGet(5);

        /// <summary>
        /// Both scan-indicator settings take their argument from Constants rather than from a
        /// literal.
        /// </summary>
        public IEnumerable<ChangeIndicator> QuickScanChangeIndicatorCombinations =>
            _db.AutoGet(Constants.DefaultQuickScanChangeIndicatorCombinations);

        public IEnumerable<ChangeIndicator> DeepScanChangeIndicatorCombinations =>
            _db.AutoGet(Constants.DefaultDeepScanChangeIndicatorCombinations);

        public long DeepScanMd5CheckBatchSize => _db.AutoGet(10);

        public int DeepScanMd5CheckBatchDelayInSeconds => _db.AutoGet(60);

        // Default value selated to next retry: 00:01:00, 00:01:00, 00:05:00,  00:15:00, 00:30:00, 01:00:00, 02:00:00, 03:00:00, 04:00:00, 05:00:00, 06:00:00, 07:00:00, 08:00:00, 09:00:00, 10:00:00, 11:00:00, 12:00:00
        public int MaxRetriesBeforeSyncRecordReset => _db.AutoGet(17);

        public int OversaturatedUploadQueueUpsellThresholdPercentage => _db.AutoGet(80);

        public bool UpsellWindowEnabled => _db.AutoGet(true);
        public bool UpsellEnabledInEuropeanUnion => _db.AutoGet(false);
        public bool UpsellEnabledInJapan => _db.AutoGet(false);

        public int HomeTabRecentUploadMaxThumbnailCount => _db.AutoGet(5);
        public int HomeTabRefreshTimeInSeconds => _db.AutoGet(60);
        public int HomeTabRecentUploadsRefreshThrottleTimeInSeconds => _db.AutoGet(60);

        public int DeleteThumbnailsInDays => _db.AutoGet(7);
        public int DeleteThisDayThumbnailsInDays => _db.AutoGet(1);

        //10 for today, yesterday and day before yesterday, times the double since for 2 copies, old and new.
        public int MaxThumbnailsPathsForDeletionCount => _db.AutoGet(2 * HomeTabRecentUploadMaxThumbnailCount);

        public int TransferStateAutoRefreshInSeconds => _db.AutoGet(3);

        public bool DefaultShouldCollapseNavigationMenu => _db.AutoGet(false);

        public bool FeedbackCampaignsEnabled => _db.AutoGet(true);

        public int BackupMetricsTimeInSeconds => _db.AutoGet(24 * 60 * 60);

        public int SyncItemsListSizeLimit => _db.AutoGet(100);

        public int ThisDayPhotoMaxThumbnailsPerBatch => _db.AutoGet(60);

        public int ThisDayPhotoMaxNodeIdsPerBatch => _db.AutoGet(200);

        public int ThisDayCalendarViewInitialNodeBatchSize => _db.AutoGet(200);

        public int ThisDayInfoExpirationHours => _db.AutoGet(2);

        public int CalendarViewStartDateFromToday => _db.AutoGet(-31);

        #region WeblabKeys

        /// <summary>
        /// Each experiment getter builds a new RemoteExperiment as its argument on every read, so
        /// no argument object is shared between properties or between calls.
        /// </summary>
        public RemoteExperiment ShowSyncDeprecationBannerDialUp => _db.AutoGet(new RemoteExperiment());

        // Note currently we don't yet have a hook to check if the treatment is MigrateToBackup
        // because we might not want to migrate for all treatments. For example, holdout groups.
        public RemoteExperiment ShowSyncToBackupMigrationBanner => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableFileSizeCheckBeforeUpload => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableCXUploadSimplification => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableAboutViewSimplification => _db.AutoGet(new RemoteExperiment());

        // Note currently we don't yet have a hook to check if the treatment is ForceMigrateToBackup
        // because we might not want to migrate for all treatments. For example, holdout groups.
        public RemoteExperiment EnableForceSyncToBackupMigration => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableThumbnailsForUploadsTab => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableNewReleaseNotes => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment RemoteConfigReliability => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableUploaderUpdate => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableWeblabClient => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableGetChildrenPaginated => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableGetEndpointsOnCdas => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableAccountOperationsOnCdas => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnableEncryptedCustomerSettings => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnablePostDownloadFileConflictCheck => _db.AutoGet(new RemoteExperiment());

        public RemoteExperiment EnablePhotosBffUrl => _db.AutoGet(new RemoteExperiment());

        #endregion WeblabKeys

        public int MultipartUploadRetryFixedDelayInMilliseconds => _db.AutoGet(5 * 1000);

        public int CheckProgressPollTimeInSeconds => _db.AutoGet(15);
        public int CheckProgressMinRetriesBeforeBackoff => _db.AutoGet(-1);
        /// <summary>
        /// The int literal makes AutoGet infer int, unlike the settings that state double
        /// explicitly; the int result is then widened to double.
        /// </summary>
        public double CheckProgressMinBackOffMilliseconds => _db.AutoGet(1000);
        /// <summary>
        /// TimeSpan.FromMinutes(1).TotalMilliseconds is 60000.
        /// </summary>
        public double CheckProgressMaxBackOffMilliseconds => _db.AutoGet((double)TimeSpan.FromMinutes(1).TotalMilliseconds);

        public long MultipartUploadMinSizeInBytes => _db.AutoGet(Constants.MegaByte * 50);

        public int MultipartUploadMaxNumberOfConcurrentParts => _db.AutoGet(4);

        public int MultipartUploadMaxRetries => _db.AutoGet(3);

        public bool WeblabEnabled => _db.AutoGet(true);
        public int WeblabRetryFixedDelayInMilliseconds => _db.AutoGet(2000);
        public int WeblabMaxRetries => _db.AutoGet(5);
        /// <summary>
        /// 3600 seconds here, 7200 for the cache interval and 43200 for the cache time-to-live on
        /// the next lines.
        /// </summary>
        public int WeblabMaxBackoffInSeconds => _db.AutoGet((int)TimeSpan.FromHours(1).TotalSeconds);
        public int WeblabCacheIntervalInSeconds => _db.AutoGet((int)TimeSpan.FromHours(2).TotalSeconds);
        public int WeblabCacheTTLInSeconds => _db.AutoGet((int)TimeSpan.FromHours(12).TotalSeconds);
        public int WeblabNativeTreatmentRefreshIntervalInSeconds => _db.AutoGet(300); /* 300 seconds = 5 mins */
        public int WeblabNativeClientInitTimeoutInSeconds => _db.AutoGet(20);
        
        /// <summary>
        /// TimeSpan.FromSeconds(60).TotalMilliseconds gives 60000.
        /// </summary>
        public int FolderSizeCounterTimeoutMilliseconds => _db.AutoGet((int)TimeSpan.FromSeconds(60).TotalMilliseconds);
        public int FolderSizeCounterMaxConcurrentTasks => _db.AutoGet(5);

        /// <summary>
        /// A new empty dictionary is allocated as the argument on each read.
        /// </summary>
        public IDictionary<ContentType, int> UploadStrategyWeights => _db.AutoGet(new Dictionary<ContentType, int>());
        public string UploadStrategyType => _db.AutoGet("weighed");

        public int ShowNewFtueTimeOutInSeconds => _db.AutoGet(30);
        public int FileSizeChangeBackoffInMilliseconds => _db.AutoGet(1000);

        public bool WeblabInitializationKeepExistingCache => _db.AutoGet(true);

        public string MinervaAwsRegion => _db.AutoGet("us-east-1");

        public bool ShowNonMediaFilterCheckbox => _db.AutoGet(false);
        public bool CanEnableSync => _db.AutoGet(false);

        public bool AggregatedMetricsEnabled => _db.AutoGet(true);
        public bool DenyMetricsEnabled => _db.AutoGet(true);
        /// <summary>
        /// The type argument is stated explicitly, and a new empty list is allocated as the
        /// argument on each read.
        /// </summary>
        public List<DenyRule> MetricsDeniedList => _db.AutoGet<List<DenyRule>>(new List<DenyRule>());

        public bool FileConflictNotificationEnabled => _db.AutoGet(false);
        public int FileConflictNotificationThrottleHours => _db.AutoGet(0);
        public string SyncDeprecationFAQLinkPath => _db.AutoGet(string.Empty);

        public int MaxCrashDuplicateCount => _db.AutoGet(10);

        public int MaxThumbnailsInCache => _db.AutoGet(200);
        public int ThumbnailsRedrawThrottleMs => _db.AutoGet(30);
        public int ThumbnailsGenerationDebounceMs => _db.AutoGet(30);

        public int QuotaManagerRefreshIntervalInSeconds => _db.AutoGet(300);
    
        public int MaxLinearRetries => _db.AutoGet(3);
        public int LinearBackOffInSeconds => _db.AutoGet(20);
        public int MaxAttemptsPerRetry => _db.AutoGet(3);
        /** A value between 0.0 and 1.0 for what fraction of a manual retry attempts overlap with the previous retry list. */
        public double ManualRetryOverlapWindowPercentage => _db.AutoGet(0.05);

        /// <summary>
        /// Publishes this same instance on Changed, then runs the base action. Subject.OnNext calls
        /// observers synchronously, so subscribers finish before the base action starts. Because
        /// the getters read _db live, a subscriber that rereads properties sees whatever the
        /// database holds at that moment.
        /// </summary>
        protected override void WatcherChangedAction()
        {
            _changed.OnNext(this);
            base.WatcherChangedAction();
        }
    }
}
