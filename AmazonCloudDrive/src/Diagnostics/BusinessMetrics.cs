/*
 * Names every business metric the client can record as one flat enum, grouped by comments into
 * feature areas. No member sets an explicit value, so each member's value is the previous member's
 * value plus one, starting from None at 0. The group comments are only layout and do not restart
 * numbering. Reordering, inserting or removing a member shifts the numeric value of every later
 * member, while their names stay the same.
 */
namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Enumeration of all business metric names.
    /// </summary>
    public enum BusinessMetrics
    {
        /// <summary>
        /// The first member, so a default BusinessMetrics value is None.
        /// </summary>
        None,

        // Client Classic
        AmazonAuth,
        /// <summary>
        /// AppLaunched is 2, because None is 0 and AmazonAuth, the first Client Classic name, is 1.
        /// </summary>
        AppLaunched,
        BackupIntervalSelected,
        BackupDeduplicationSelected,
        DownloadComplete,
        DownloadRateLimit,
        DownloadStart,
        DownloadFailure,
        DownloadThread,
        ExcludeNewCloudFolders,
        FileTypeSelected,
        LoginScreenLoadFailed,
        LoginScreenOpen,
        LoginSuccess,
        TermOfUse,
        Register,
        ForgotPassword,
        ManualUploadComplete,
        ManualUploadStart,
        MassDelete,
        NumOfAddClick,
        NumOfCantWriteConfigOnExtDr,
        NumOfDeletedSchedule,
        NumOfEditClick,
        NumOfRetryFailedClick,
        NumOfScanNowClick,
        NumOfSchedules,
        OnboardingAbandoned,
        OnboardingDefaultCloudFolderChanged,
        OnboardingDefaultLocalFolderChanged,
        OnboardingScreenClick,
        SignInDwellTime,
        OnboardingSyncDwellTime,
        OnboardingSyncEnableDefaultChanged,
        OnboardingToNextClick,
        OverflowMenuClick,
        PauseAll,
        PreferencesClick,
        ProxySettingsType,
        ResumeAll,
        ReuploadFileFound,
        ReuploadFileMatch,
        ReuploadFileQueued,
        SelectiveSyncDeselectAll,
        SelectiveSyncLocal,
        SelectiveSyncSelectAll,
        SelectiveSyncUpdate,
        SessionResume,
        SessionStart,
        SessionStop,
        SessionSuspend,
        StartOnStartup,
        StatusClick,
        StatusFilter,
        StatusOpen,
        SyncDeletedFolder,
        SyncFolderCreated,
        SyncFolderSelection,
        SyncMenuClick,
        SyncNewCloudFolders,
        SyncQueueTimeout,
        TaskbarClick,
        UpdateNotificationClick,
        UploadMigrationFailedForceRecreate,
        UploadMigrationFailedRenames,
        UploadRateLimit,
        UploadThread,
        ExcludeHiddenFiles,
        ViewContent,
        YourAccountClick,
        DotNetVersion,
        OsBits,
        DotNetBits,
        SplitViewDisplayMode,
        ActivityDisplayMode,
        WindowOpened,
        /// <summary>
        /// WindowClosed ends the Client Classic group at 77, so the CDP names that follow start at
        /// 78.
        /// </summary>
        WindowClosed,

        // CDP
        AutoConnectBackup,
        AutoConnectDontAskAgain,
        GetChangesStuck,
        AlbumDownloadStart,
        StatusPopupStartBackup,
        StatusPopupNotificationEnacted,
        ThisDay,
        EnableNotificationBadging,
        SyncEnabled,
        SyncSession,
        /// <summary>
        /// BackupConfig is 88, and counting continues straight into the Dedupe group with 89.
        /// </summary>
        BackupConfig,

        // Dedupe
        IosHeicDedupePromptDesktopAndIos,
        IosHeicDedupePromptIosOnly,
        DragDrop,
        /// <summary>
        /// The drag names sit under the Dedupe comment but take ordinary consecutive values, 91 and
        /// 92, so the grouping comment has no effect on the enum.
        /// </summary>
        DragStarted,

        // Explorer SPA
        ScreenView,
        HomeTabClick,
        Skip,
        Next,
        Learn,
        NoFolder,
        Pictures,
        Movies,
        Both,
        Done,
        /// <summary>
        /// Member names must be unique across the whole enum, so any other group that declared a
        /// generic name used here, such as Skip, Next or Done, would not compile.
        /// </summary>
        FeedbackResult,

        // S4S
        ContinueToSetUp,

        // APS URL Rerouting Banners
        DownloadDriveFolders,
        LearnDeprecationDrive,
        GoToBulkDownloadPage,

        // Services
        ViewOpened,
        HyperlinkClicked,
        PrimaryButtonClicked,
        DoNotShowAgainClicked,

        // Backup Details Version 2
        BackupComplete,
        TotalCountOnDevice,
        TotalCountAutoSave,
        TotalCountManual,
        BackupCountOnDevice,
        BackupCountAutoSave,
        BackupCountManual,
        ErrorWindowRetryAll,
        ErrorWindowRetry,
        ErrorWindowSkip,
        ErrorWindowFix,
        ReAddSkippedRecordsToQueue,
        FileSizeSmall,
        FileSizeSmallTime,
        FileSizeMedium,
        FileSizeMediumTime,
        FileSizeLarge,
        FileSizeLargeTime,
        /// <summary>
        /// The ResumableUpload and MultipartUploads names count outcomes of chunked uploads.
        /// </summary>
        ResumableUploadTotalRequests,
        ResumableUploadAbortRetryLater,
        ResumableUploadAbortCompleting,
        ResumableUploadFailed,
        ResumableUploadExpired,
        ResumableUploadResumed,
        ResumableUploadOverwritten,
        ResumableUploadCreated,
        MultipartUploadsTotal,
        MultipartUploadsCompleted,
        MultipartUploadsFailed,
        MultipartUploadsMediumCompletingTime,
        MultipartUploadsMediumCompletedTime,
        MultipartUploadsLargeCompletingTime,
        MultipartUploadsLargeCompletedTime,
        MultipartUploadsCompletedTo5GB,
        MultipartUploadsCompletedLargerThan5GiB,
        /// <summary>
        /// The completion-milliseconds names, 147 and 148, follow the matching completed-count
        /// names at 145 and 146.
        /// </summary>
        MultipartUploadsCompletionMillisecondsTo5GB,
        MultipartUploadsCompletionMillisecondsLargerThan5GiB,
        /// <summary>
        /// AddBackupFromContextMenu is 149 and still falls under the Backup Details Version 2
        /// comment, after the chunked-upload names.
        /// </summary>
        AddBackupFromContextMenu,

        // Bulk Download
        SeenCheckbox,
        ClickCheckboxOn,
        ClickCheckboxOff,
        ClickDownload,
        DoNotAskAgain,
        AskAgain,
        Ignore,
        Replace,
        SaveAsNew,
        EnqueueModal,

        // SpaceManagement (flexStorage)
        SeenBanner,
        ViewOnWeb,
        DialogOpened,
        LinkOpened,
        Dismissed,
        ShouldShow,
        /// <summary>
        /// ShouldShow and ShouldNotShow are separate members, 165 and 166, rather than one member
        /// paired with a flag.
        /// </summary>
        ShouldNotShow,

        // DriveMigration
        MigrationStart,
        MigrationFailure,
        MigrationSuccess,

        // Drive window
        LaunchDriveWindow,
        DragAndDropFilesCount,
        BackedUpSuccessBytes,

        // FTUE
        FtueShouldOpen,
        FtueOpenGetStarted,
        AddFolderClicked,
        FolderAdded,
        FolderRemoved,
        NumOfFoldersAddedInFTUE,
        UpgradeStorageWebView,

        // Preferences
        NewItemSyncEnabled,
        /// <summary>
        /// NewItemSyncEnabled and NewItemSyncDisabled take 180 and 181.
        /// </summary>
        NewItemSyncDisabled,

        // Sync deprecation banner
        ViewImpression,
        /// <summary>
        /// ViewDismissed is 183, so BuyMoreStorageButtonClicked, declared last, is 184. Adding new
        /// names after it leaves every existing value unchanged.
        /// </summary>
        ViewDismissed,

        /// <summary>
        /// The last member, placed outside any feature group.
        /// </summary>
        BuyMoreStorageButtonClicked
    }
}
