/*
 * Defines the read-only contract for the client's tuning values: poll intervals, timeouts, retry
 * and back-off parameters, queue and buffer sizes, memory and size limits, feature switches, UI
 * defaults and Weblab remote experiments. Every value is a getter with no setter, so consumers can
 * only read, and loading and storing are left to the implementation. Changed publishes the
 * settings object itself, so a subscriber can read the new values straight from what it receives
 * without holding a separate reference.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Units are carried only by name suffixes such as InSeconds, InMilliseconds, InHours, InBytes
    /// and KiloBytesPerSecond. The types are plain int, long and double, so the compiler catches no
    /// unit mix-up.
    /// </summary>
    public interface IAppSettings
    {
        IObservable<IAppSettings> Changed { get; }

        /// <summary>
        /// Nothing in the contract says whether a Reload call makes Changed emit, so callers must
        /// not depend on it either way.
        /// </summary>
        void Reload();

        int AutoSaveSchedulePollIntervalInSeconds { get; }
        /// <summary>
        /// This is a thread count, not a duration. An int can also hold zero or negative values,
        /// and the interface does not exclude them.
        /// </summary>
        int ScheduleWorkerMaxEnumeratingThreads { get; }
        int DatabaseWriteLockTimeoutInSeconds { get; }
        int DatabaseOptimizeIntervalInSeconds { get; }
        int SyncPollIntervalInSeconds { get; }
        int SyncMaxQueues { get; }
        /// <summary>
        /// Stream buffer sizes carry no unit suffix, unlike the byte limits declared as long
        /// further down.
        /// </summary>
        int FileStreamUploadBuffer { get; }
        int FileStreamDownloadBuffer { get; }
        int FolderStatusUpdateIntervalInSeconds { get; }
        /// <summary>
        /// These four values are related: upper and lower byte bounds, a double factor and a plain
        /// byte count. They are long so byte sizes can exceed int's limit of 2,147,483,647. The
        /// interface does not relate them or require the minimum to stay below the maximum.
        /// </summary>
        long CloudDriveGetChangesDatabaseMaxBytesStoredInMemory { get; }
        long CloudDriveGetChangesDatabaseMinBytesStoredInMemory { get; }
        double CloudDriveGetChangeDatabaseSystemMemoryUsageFactor { get; }
        long CloudDriveGetChangesDatabaseBytesStoredInMemory { get; }
        long CloudDriveGetChangesCheckpointMaxSizeInBytes { get; }
        int CloudDriveAccountRefreshTimeInSeconds { get; }
        int CloudDriveEndpointsCacheAgeInSeconds { get; }
        int CloudDriveEndpointsRetries { get; }
        int CloudDriveEndpointsBetweenRetriesInSeconds { get; }
        /// <summary>
        /// These are three get-changes timings in seconds: a general one, and separate values for
        /// when sync is enabled and when it is disabled. Choosing between them is left to the code
        /// that reads them.
        /// </summary>
        int CloudDriveGetChangesTimeInSeconds { get; }
        int GetChangesSyncEnabledTimeInSeconds { get; }
        int GetChangesSyncDisabledTimeInSeconds { get; }
        /// <summary>
        /// The download buffer, timeout, minimum transfer rate and slow-event count mirror the
        /// upload group that follows. MaxConsecutiveSlowDownloadEvents is a count, not a time.
        /// </summary>
        int CloudDriveServiceDownloadNetworkBuffer { get; }
        int CloudDriveServiceDownloadTimeoutInSeconds { get; }
        int CloudDriveServiceDownloadMinTransferBytesPerSecond { get; }
        int MaxConsecutiveSlowDownloadEvents { get; }
        int CloudDriveServiceGetChangesLimitSize { get; }
        /// <summary>
        /// Max back-off, a double growth factor and a retry count form a trio that is repeated
        /// below for the Panda service and for notifications. The double lets the factor be
        /// fractional, for example 1.5.
        /// </summary>
        int CloudDriveServiceMaxBackOffInSeconds { get; }
        double CloudDriveServiceBackOffFactor { get; }
        int CloudDriveServiceRetries { get; }
        int CloudDriveServiceUploadNetworkBuffer { get; }
        int CloudDriveServiceUploadTimeoutInSeconds { get; }
        int CloudDriveServiceUploadMinTransferBytesPerSecond { get; }
        int MaxConsecutiveSlowUploadEvents { get; }
        int SendCrashLogsTimeInSeconds { get; }
        int CloudDriveNetworkTimeoutInSeconds { get; }
        int FolderScannerRescanIntervalInSeconds { get; }
        /// <summary>
        /// The backup scanning intervals and the non-business-hours offset are in hours, unlike
        /// most neighbouring values, which are in seconds.
        /// </summary>
        int BackupScannerCheckIntervalInHours { get; }
        int BackupScanIntervalInHours { get; }
        int BackupDeepScanIntervalInHours { get; }
        int NonBusinessHoursOffsetInHours { get; }
        int FileScannerMaxQueues { get; }
        int SyncReconciliationPollIntervalInSeconds { get; }
        int FileScannerPollIntervalInSeconds { get; }
        int PandaServiceMaxBackOffInSeconds { get; }
        double PandaServiceBackOffFactor { get; }
        int PandaServiceRetries { get; }
        int PandaNetworkTimeoutInSeconds { get; }
        int AccessTokenTimeBetweenRetriesInSeconds { get; }
        int AccessTokenMaxRetries { get; }
        int FileSystemDatabaseMaxInsertSize { get; }
        int KillMessageShowTimeInSeconds { get; }
        int NetworkAvailabilityCheckTimeInSeconds { get; }
        int NetworkThrottlingMaxSleepTimeInSeconds { get; }
        /// <summary>
        /// Throttling caps are in kilobytes per second, the same unit as
        /// ICustomerSettings.UploadTransferKiloBytesPerSecond and
        /// DownloadTransferKiloBytesPerSecond.
        /// </summary>
        int NetworkThrottlingMaxUploadTransferKiloBytesPerSecond { get; }
        int NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond { get; }
        int DisconnectedNetworkAvailabilityCheckTimeInSeconds { get; }
        int WorkerManagerCleanupTimeInSeconds { get; }
        int WorkerMaxRestarts { get; }
        int WorkerMaxRestartsWindowInSeconds { get; }
        /// <summary>
        /// These are customer-facing download queue bounds, an ignore flag, and the app's own
        /// maximum and default counts. ICustomerSettings.DownloadQueues is a settable int, and
        /// neither interface keeps it between these bounds.
        /// </summary>
        int CustomerSettingsMaxSupportedDownloadQueues { get; }
        int CustomerSettingsMinSupportedDownloadQueues { get; }
        bool IgnoreCustomerSettingsDownloadQueuesSetting { get; }
        int DownloadMaxQueues { get; }
        int DownloadQueues { get; }
        int DownloadDelayInSeconds { get; }
        /// <summary>
        /// Declared long so a part size in bytes can exceed int range, while the part count stays
        /// an int.
        /// </summary>
        long ParallelDownloadMinPartSizeInBytes { get; }
        int ParallelDownloadMaxParts { get; }
        int ManualDownloadMaxRetries { get; }
        int ManualDownloadPollIntervalInSeconds { get; }
        int ManualDownloadQueueTimeoutInSeconds { get; }
        /// <summary>
        /// The upload queue values follow the same shape as the download ones above, and they pair
        /// with ICustomerSettings.UploadQueues in the same way.
        /// </summary>
        int CustomerSettingsMaxSupportedUploadQueues { get; }
        int CustomerSettingsMinSupportedUploadQueues { get; }
        bool IgnoreCustomerSettingsUploadQueuesSetting { get; }
        int UploadMaxQueues { get; }
        int UploadQueues { get; }
        int UploadDelayInSeconds { get; }
        int ManualUploadMaxRetries { get; }
        int ManualUploadPollIntervalInSeconds { get; }
        int ManualUploadQueueTimeoutInSeconds { get; }
        int SyncEngineQueueTimeoutInSeconds { get; }
        int TransferMetricsMetricsMaxCount { get; }
        int TransferMetricsMaxWindowInSeconds { get; }
        /// <summary>
        /// Declared long so a maximum file size above about 2 GB fits.
        /// </summary>
        long CloudDriveServiceUploadMaxFileSizeInBytes { get; }
        int ServiceAvailabilityCheckTimeInSeconds { get; }
        int ServiceUnavailabilityCheckTimeInSeconds { get; }
        int SessionPingTimeInSeconds { get; }
        int SyncSessionPingTimeInSeconds { get; }
        int SettingsRefreshTimeInSeconds { get; }
        int DefaultAutoUpdateAfterTimeInSeconds { get; }
        int NotifyOverQuotaAfterTimeInSeconds { get; }
        /// <summary>
        /// Per-core ratios are double so they can be fractional. Any whole count of queues or
        /// connections derived from them needs a conversion to int.
        /// </summary>
        double MaxNumberOfQueuesPerProcessorCore { get; }
        double MaxNumberOfNetworkConnectionsPerProcessorCore { get; }
        int MaxNumberOfConcurrentNetworkConnections { get; }
        int MaxNumberOfServicePoints { get; }
        /// <summary>
        /// This value is in milliseconds, while the neighbouring counts are unitless.
        /// </summary>
        int MaxIdleTimeOfServicePointsInMilliseconds { get; }
        int StatusWindowStatisticsRefreshTimeInSeconds { get; }
        /// <summary>
        /// The minimum resumable size is a long byte count, and a separate bool switches resumable
        /// uploads as a whole.
        /// </summary>
        long ResumableUploadsMinSizeInBytes { get; }
        bool ResumableUploadsEnabled { get; }
        int ResumableMaxRetryLaterTimeInSeconeds { get; }
        int ResumableMaxCompletingTimeInSeconds { get; }
        int SendPmetLogsTimeInSeconds { get; }
        int SendBusinessMetricsTimeInSeconds { get; }
        int SushiMaxRetryAttempts { get; }
        int SendUserLogsTimeInSeconds { get; }
        int DeleteCrashLogsTimeInSeconds { get; }
        int WorkerRunLoopCheckInSeconds { get; }
        /// <summary>
        /// These are the minimum, default-when-throttling-is-enabled and maximum bandwidth rates in
        /// kilobytes per second. The interface does not require min ≤ default ≤ max.
        /// </summary>
        int CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond { get; }
        int CustomerSettingsDefaultBandwidthRateInKiloBytesPerSecondIfThrottlingIsEnabled { get; }
        int CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond { get; }
        /// <summary>
        /// Version limits are strings, so comparing them against the running OS needs parsing by
        /// the caller.
        /// </summary>
        string MinimumSupportedWindowsVersion { get; }
        string MinimumSupportedMacVersion { get; }
        int CampaignWindowTimeoutInSeconds { get; }
        int CloudDriveScannerRescanIntervalInSeconds { get; }
        int NotificationsNetworkTimeoutInSeconds { get; }
        int NotificationsRequestTimeoutInSeconds { get; }
        /// <summary>
        /// This notification back-off trio has the same shape as the CloudDriveService one.
        /// </summary>
        int NotificationsMaxBackOffInSeconds { get; }
        double NotificationsBackOffFactor { get; }
        int NotificationsRetries { get; }
        int NotificationsConnectionRefreshTimeInSeconds { get; }
        int CloudDriveGetChangesNotificationThrottleInSeconds { get; }
        int FileSyncSelectionCacheInvalidationInSeconds { get; }
        bool NotificationsUseScopedAuthentication { get; }
        int PushChangesServiceDedupeWindowInSeconds { get; }
        /// <summary>
        /// These are sync-engine back-off bounds with a factor and a retry threshold before
        /// back-off. The resumable completion and pending-node completion groups below reuse the
        /// min, max and threshold pattern but have no factor of their own.
        /// </summary>
        int SyncEngineOperationMaxBackOffInSeconds { get; }
        int SyncEngineOperationMinBackOffInSeconds { get; }
        double SyncEngineOperationBackOffFactor { get; }
        int SyncEngineOperationMinRetriesBeforeBackOff { get; }
        int ResumableCompletionSyncMaxBackOffInSeconds { get; }
        int ResumableCompletionSyncMinBackOffInSeconds { get; }
        int ResumableCompletionManualUploadMaxBackOffInSeconds { get; }
        int ResumableCompletionManualUploadMinBackOffInSeconds { get; }
        int ResumableCompletionMinRetriesBeforeBackOff { get; }
        int ResumableCompletionMaxTotalWaitTimeInSeconds { get; }
        /// <summary>
        /// These are a time window in seconds, a count threshold within that window, and a wait in
        /// seconds between successive mass-delete notifications.
        /// </summary>
        int MassDeletesNotificationWindowInSeconds { get; }
        int MassDeletesThresholdForCurrentWindow { get; }
        int WaitTimeBetweenMassDeletesNotificationsInSeconds { get; }
        /// <summary>
        /// This cache group has a memory limit in megabytes, a polling interval typed as a string
        /// rather than an int, and a long sliding expiration in seconds. The string's format is
        /// fixed only by whatever parses it.
        /// </summary>
        int FilesSyncRecordCacheMemoryLimitInMegaBytes { get; }
        string FilesSyncRecordCachePollingIntervalToEnforceMemoryLimit { get; }
        long FilesSyncRecordCacheItemSlidingExpirationTimeInSeconds { get; }
        int NotifyForUpdateInSeconds { get; }
        int BackupWatcherPollIntervalInSeconds { get; }
        bool DefaultOnboardingDedupeChecked { get; }
        bool DefaultPostOnboardingDedupeChecked { get; }
        /// <summary>
        /// These onboarding and post-onboarding defaults use enum types from the database and UI
        /// namespaces, so this settings contract depends on both.
        /// </summary>
        Database.ManualUpload.ContentFilter DefaultOnboardingContentFilter { get; }
        Database.ManualUpload.ContentFilter DefaultPostOnboardingContentFilter { get; }
        UI.DriveWindow.DesktopBackupLegacyViews.IntervalOption DefaultOnboardingIntervalOption { get; }
        UI.DriveWindow.DesktopBackupLegacyViews.IntervalOption DefaultPostOnboardingIntervalOption { get; }
        int PendingNodeNeedsCompletionMinRetriesBeforeBackoff { get; }
        int PendingNodeNeedsCompletionMinBackoffInSeconds { get; }
        int PendingNodeNeedsCompletionMaxBackoffInSeconds { get; }
        int PendingNodeNeedsCompletionAbortRetryInSeconds { get; }
        double LowPriorityUploadDistributionFactor { get; }
        /// <summary>
        /// FileSizeThreshold has no unit suffix. The near-quota values that follow are both double,
        /// even the one expressed in bytes.
        /// </summary>
        long FileSizeThreshold { get; }
        int UploadRecordsCacheMaxSize { get; }
        double NearQuotaValueInPercent { get; }
        double NearQuotaValueInBytes { get; }
        bool EnableRebrandWelcomeView { get; }
        int EnumerationMetricReportingIntervalInSeconds { get; }
        bool EnableReupdate { get; }
        int ReupdateIntervalInHours { get; }
        bool EnableDeploymentService { get; }
        int AppPerformanceAggregationIntervalInSeconds { get; }
        int AppPerformanceAggregationIntervalReportingCount { get; }
        IEnumerable<string> DeprecatedMarketplaceIds { get; }
        int MaxCrashLogsToForceUploadOnStartup { get; }
        bool EnableMqttTraceListener { get; }
        string NotificationsEndpoint { get; }
        int DelighterPollingIntervalInMinutes { get; }
        int DelighterNotificationForceDisplayCount { get; }
        int ThisDayNotificationWelcomeTextFadeTimeInSeconds { get; }
        int ThisDayNotificationScrollTimeInSeconds { get; }
        /// <summary>
        /// There are two separate sequences of ChangeIndicator values, one for quick scans and one
        /// for deep scans.
        /// </summary>
        IEnumerable<Services.ChangeIndicator> QuickScanChangeIndicatorCombinations { get; }
        IEnumerable<Services.ChangeIndicator> DeepScanChangeIndicatorCombinations { get; }
        /// <summary>
        /// The batch size is a long, while the delay between batches is an int in seconds.
        /// </summary>
        long DeepScanMd5CheckBatchSize { get; }
        int DeepScanMd5CheckBatchDelayInSeconds { get; }
        int MaxRetriesBeforeSyncRecordReset { get; }
        int OversaturatedUploadQueueUpsellThresholdPercentage { get; }
        bool UpsellWindowEnabled { get; }
        bool UpsellEnabledInEuropeanUnion { get; }
        bool UpsellEnabledInJapan { get; }
        int HomeTabRefreshTimeInSeconds { get; }
        int HomeTabRecentUploadsRefreshThrottleTimeInSeconds { get; }
        int HomeTabRecentUploadMaxThumbnailCount { get; }
        int DeleteThumbnailsInDays { get; }
        int DeleteThisDayThumbnailsInDays { get; }
        int MaxThumbnailsPathsForDeletionCount { get; }
        /// <summary>
        /// A timeout in milliseconds rather than seconds.
        /// </summary>
        int CloudPickerNodeSizingTimeoutInMilliseconds { get; }
        int TransferStateAutoRefreshInSeconds { get; }
        bool DefaultShouldCollapseNavigationMenu { get; }
        bool FeedbackCampaignsEnabled { get; }
        int BackupMetricsTimeInSeconds { get; }
        int SyncItemsListSizeLimit { get; }
        int ThisDayPhotoMaxThumbnailsPerBatch { get; }
        int ThisDayPhotoMaxNodeIdsPerBatch { get; }
        int ThisDayCalendarViewInitialNodeBatchSize { get; }
        int ThisDayInfoExpirationHours { get; }
        int CalendarViewStartDateFromToday { get; }

        /// <summary>
        /// The multipart upload values are a fixed retry delay in milliseconds, a long minimum size
        /// in bytes, a cap on concurrent parts and a retry count. The check-progress back-off
        /// values below use double milliseconds instead.
        /// </summary>
        int MultipartUploadRetryFixedDelayInMilliseconds { get; }
        long MultipartUploadMinSizeInBytes { get; }
        int MultipartUploadMaxNumberOfConcurrentParts { get; }
        int MultipartUploadMaxRetries { get; }

        /// <summary>
        /// How often the client polls the server for multipart upload completion progress.
        /// </summary>
        int CheckProgressPollTimeInSeconds { get; }
        
        /// <summary>
        /// Minimum number of retries before backoff when polling for multipart upload completion progress.
        /// </summary>
        int CheckProgressMinRetriesBeforeBackoff { get; }

        /// <summary>
        /// Minimum backoff in milliseconds when polling for multipart upload completion progress.
        /// </summary>
        double CheckProgressMinBackOffMilliseconds { get; }

        /// <summary>
        /// Maximum backoff in milliseconds when polling for multipart upload completion progress.
        /// </summary>
        double CheckProgressMaxBackOffMilliseconds { get; }

        /// <summary>
        /// The Weblab values mix a fixed retry delay in milliseconds with back-off, cache interval,
        /// cache TTL, treatment refresh and client init timeout values in seconds.
        /// </summary>
        int WeblabRetryFixedDelayInMilliseconds { get; }
        bool WeblabEnabled { get; }
        int WeblabMaxRetries { get; }
        int WeblabMaxBackoffInSeconds { get; }
        int WeblabCacheIntervalInSeconds { get; }
        int WeblabCacheTTLInSeconds { get; }
        int WeblabNativeTreatmentRefreshIntervalInSeconds { get; }
        int WeblabNativeClientInitTimeoutInSeconds { get; }
        /// <summary>
        /// The timeout is in milliseconds, and the task count caps how many folder size tasks run
        /// at once.
        /// </summary>
        int FolderSizeCounterTimeoutMilliseconds { get; }
        int FolderSizeCounterMaxConcurrentTasks { get; }
        /// <summary>
        /// The property has no setter, but IDictionary itself permits adding and removing entries,
        /// so a caller holding the returned dictionary can change its contents. Weights are ints
        /// keyed by content type.
        /// </summary>
        IDictionary<Database.ContentType, int> UploadStrategyWeights { get; }
        /// <summary>
        /// The strategy type is a plain string, so its valid values are fixed only by the code that
        /// reads it.
        /// </summary>
        string UploadStrategyType { get; }
        int ShowNewFtueTimeOutInSeconds { get; }
        int FileSizeChangeBackoffInMilliseconds { get; }
        bool WeblabInitializationKeepExistingCache { get; }
        /// <summary>
        /// The region is held as a plain string.
        /// </summary>
        string MinervaAwsRegion { get; }
        bool ShowNonMediaFilterCheckbox { get; }

        /// <summary>
        /// Gets a value indicating whether the "enableSync" url query parameter
        /// is allowed to call the sync setup methods.
        /// </summary>
        bool CanEnableSync { get; }

        /// <summary>
        /// Gets a value indicating whether the behavioral metrics generated
        /// by the application are aggregated by metric class, a.k.a the "metrics rollup".
        /// </summary>
        bool AggregatedMetricsEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether we'd like
        /// to limit the upload of observability artifacts.
        /// </summary>
        bool DenyMetricsEnabled { get; }

        /// <summary>
        /// Gets the deny list of observabilies, each rule specifying
        /// a metric or aggregation that should not be published.
        /// </summary>
        List<Infrastructure.DenyRule> MetricsDeniedList { get; }

        /// <summary>
        /// A flag for file conflict notifications, paired with a throttle period in hours.
        /// </summary>
        bool FileConflictNotificationEnabled { get; }

        int FileConflictNotificationThrottleHours { get; }
        /// <summary>
        /// This holds a path string rather than a complete link.
        /// </summary>
        string SyncDeprecationFAQLinkPath { get; }

        int MaxCrashDuplicateCount { get; }

        /// <summary>
        /// Gets the max number of images that can be stored and drawn at a time.
        /// If the number of thumbnails that're attempting to render exceed this limit,
        /// we'll throttle the allowable set of new thumbnails to not exceed the maximum.
        /// </summary>
        int MaxThumbnailsInCache { get; }

        /// <summary>
        /// How long to wait for, before enforcing a limit of how frequently thumbnails can redraw.
        /// </summary>
        int ThumbnailsRedrawThrottleMs { get; }

        /// <summary>
        /// After receiving a request for a new thumbnail, how long to wait
        /// to allow for any other thumbnail requests to come in on the Observable window before
        /// processing the thumbnail requests.
        /// This cannot be 0, as it's possible that because we are debouncing,
        /// multiple HomeViewModel AddThumbnail calls will be processed at the same time.
        /// </summary>
        int ThumbnailsGenerationDebounceMs { get; }

        /// <summary>
        /// How frequently the quota capability checks will be
        /// re-evaluated and the streams which gate certain
        /// UI actions will be filtered out.
        /// </summary>
        int QuotaManagerRefreshIntervalInSeconds { get; }

        /// <summary>
        /// Retry policy settings for enforcing retries once
        /// the library-provided 5min retry window has elapsed.
        /// </summary>
        int MaxLinearRetries { get; }
        /// <summary>
        /// These continue the retry group documented above: a linear back-off in seconds, an
        /// attempt cap per retry, and an overlap percentage held as a double.
        /// </summary>
        int LinearBackOffInSeconds { get; }
        int MaxAttemptsPerRetry { get; }
        double ManualRetryOverlapWindowPercentage { get; }

        /// <summary>
        /// Each remaining member returns a RemoteExperiment object rather than a resolved on/off
        /// flag, so callers receive the Weblab experiment itself.
        /// </summary>
        Services.Weblab.Model.RemoteExperiment
            ShowSyncDeprecationBannerDialUp { get; }

        Services.Weblab.Model.RemoteExperiment
            ShowSyncToBackupMigrationBanner { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableFileSizeCheckBeforeUpload { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableCXUploadSimplification { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableAboutViewSimplification { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableForceSyncToBackupMigration { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableThumbnailsForUploadsTab { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableNewReleaseNotes { get; }

        Services.Weblab.Model.RemoteExperiment 
            RemoteConfigReliability { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableUploaderUpdate { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableWeblabClient { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableGetChildrenPaginated { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableGetEndpointsOnCdas { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableAccountOperationsOnCdas { get; }

        Services.Weblab.Model.RemoteExperiment
            EnableEncryptedCustomerSettings { get; }

        Services.Weblab.Model.RemoteExperiment
            EnablePhotosBffUrl { get; }

        Services.Weblab.Model.RemoteExperiment
            EnablePostDownloadFileConflictCheck { get; }
    }
}
