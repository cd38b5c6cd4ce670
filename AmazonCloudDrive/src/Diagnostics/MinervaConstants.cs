/*
 * Collects Minerva identifiers as public string constants, most of them Group and Schema pairs
 * that share a name prefix and sit next to each other. The first block covers app areas and the
 * block under the CDP comment covers further ones. A few areas are split into _Crit, _NonCrit and
 * _Misc pairs, and a few add an extra schema with no group of its own. Being const, each value is
 * copied into every assembly that reads it when that assembly is built, so a changed value reaches
 * other assemblies only once they are rebuilt.
 */
namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Contains constants for Amazon.CloudDrive.Diagnostics Minerva schemas. The format is Name+Schema or Name+Group.
    /// </summary>
    public static class MinervaConstants
    {
        // Minerva schema upgrade file
        public const string CustomConfigurationFileName = "customConfiguration";
        
        // Schemas
        public const string AccountStatusGroup = "hc2wztnu";
        /// <summary>
        /// Pairs with AccountStatusGroup just above. Throughout the class each Schema line directly
        /// follows the Group line of the same prefix, and keeping that order makes a missing half
        /// of a pair easy to spot.
        /// </summary>
        public const string AccountStatusSchema = "y5v7/2/03330400";
        /// <summary>
        /// First of three AmazonAuth pairs. The _Crit, _NonCrit and _Misc suffixes split one area
        /// into three separate group and schema values, so a metric picks its pair by suffix, and
        /// the wrong suffix points it at a different group and schema.
        /// </summary>
        public const string AmazonAuthGroup_Crit = "q20ih26f";
        public const string AmazonAuthSchema_Crit = "ptp9/2/02330460";
        public const string AmazonAuthGroup_NonCrit = "ygtu64nb";
        public const string AmazonAuthSchema_NonCrit = "kwm7/2/01330600";
        public const string AmazonAuthGroup_Misc = "7ppyphlc";
        public const string AmazonAuthSchema_Misc = "a1qk/2/01330600";
        public const string AppGroup = "j5otq4v3";
        public const string AppSchema = "hszf/2/03330400";
        public const string BackupTabGroup = "e2b3zddz";
        public const string BackupTabSchema = "9asx/2/02330460";
        /// <summary>
        /// Same three-way split as AmazonAuth, applied to CloudDriveDatabase; each of the three
        /// groups and three schemas holds a different value.
        /// </summary>
        public const string CloudDriveDatabaseGroup_Crit = "cwvtus7b";
        public const string CloudDriveDatabaseSchema_Crit = "acsj/2/01330600";
        public const string CloudDriveDatabaseGroup_NonCrit = "cjsm4h0m";
        public const string CloudDriveDatabaseSchema_NonCrit = "dslv/2/01330600";
        public const string CloudDriveDatabaseGroup_Misc = "c8n51ezx";
        public const string CloudDriveDatabaseSchema_Misc = "nhnm/2/01330600";
        /// <summary>
        /// CloudDriveService repeats the _Crit, _NonCrit and _Misc split, again with six distinct
        /// values.
        /// </summary>
        public const string CloudDriveServiceGroup_Crit = "pgzdf126";
        public const string CloudDriveServiceSchema_Crit = "ws3i/2/01330600";
        public const string CloudDriveServiceGroup_NonCrit = "kxoxgmog";
        public const string CloudDriveServiceSchema_NonCrit = "euwy/2/01330600";
        public const string CloudDriveServiceGroup_Misc = "v0wvk9y9";
        public const string CloudDriveServiceSchema_Misc = "30ip/2/01330600";
        public const string ContentFilterGroup = "gf2vtzei";
        public const string ContentFilterSchema = "bs2e/2/01330600";
        /// <summary>
        /// Crash, CrashOperation and, further down, WorkerCrash are three separate pairs with
        /// different values, not variants of one area, so pick by the exact name.
        /// </summary>
        public const string CrashGroup = "tz3ujlpb";
        public const string CrashSchema = "dpni/2/02330460";
        public const string CrashOperationGroup = "4kl3srwd";
        public const string CrashOperationSchema = "c9u6/2/03330400";
        public const string DetMetricsGroup = "6o92uic8";
        public const string DetMetricsSchema = "ng3a/2/01330600";
        public const string ErrorWindowGroup = "8bqhvka7";
        public const string ErrorWindowSchema = "0bu5/2/01330600";
        public const string FatalGroup = "mh75eo75";
        public const string FatalSchema = "ki4c/2/02330460";
        public const string FileSystemCounterGroup = "f0peuozb";
        public const string FileSystemCounterSchema = "uwni/2/01330600";
        public const string FileTypeGroup = "vrkqhcjj";
        public const string FileTypeSchema = "vzy6/2/03330400";
        public const string GenericGroup = "coxs26dm";
        public const string GenericSchema = "jxod/2/04330400";
        public const string IntervalOptionGroup = "wreq9suk";
        public const string IntervalOptionSchema = "bj6q/2/01330600";
        public const string MediaTypeCompleteGroup = "yqw7r815";
        public const string MediaTypeCompleteSchema = "wgze/2/01330600";
        public const string ModalViewGroup = "c30oq4cx";
        public const string ModalViewSchema = "exxe/2/03330400";
        /// <summary>
        /// NameConflictModal and NameConflictNotification are separate pairs; NameConflictError in
        /// the CDP block is a third, and several upload areas carry their own name-conflict
        /// schemas.
        /// </summary>
        public const string NameConflictModalGroup = "1c9o8kv9";
        public const string NameConflictModalSchema = "jpiq/2/02330400";
        public const string NameConflictNotificationGroup = "pj6n0ioo";
        public const string NameConflictNotificationSchema = "6rbv/2/03330400";
        /// <summary>
        /// MultipartUploadPartException is a pair of its own, separate from MultipartUploads in the
        /// CDP block; Upload is singular in this name.
        /// </summary>
        public const string MultipartUploadPartExceptionGroup = "ude5ylvd";
        public const string MultipartUploadPartExceptionSchema = "n293/2/01330600";
        public const string NodePendingCreationGroup = "wtf26j7b";
        public const string NodePendingCreationSchema = "7n23/2/01330600";
        public const string OnboardingGroup = "b16461ya";
        public const string OnboardingSchema = "qi66/2/01330600";
        public const string OneTimeBackupsGroup = "3n3bkizy";
        public const string OneTimeBackupsSchema = "w4v6/2/01330600";
        public const string PreferencesGroup = "0nvt6izs";
        public const string PreferencesSchema = "s7pa/2/01330600";
        /// <summary>
        /// Miscellaneous is a standalone area pair, separate from the _Misc suffixed pairs, which
        /// each belong to their own area and hold other values.
        /// </summary>
        public const string MiscellaneousGroup = "0nc9ezx1";
        public const string MiscellaneousSchema = "jpi3/2/02330460";
        public const string ResumableUploadsGroup = "6vo4ib8x";
        public const string ResumableUploadsSchema = "nl4i/2/01330600";
        /// <summary>
        /// An extra schema in the ResumableUploads area with no group constant named for it;
        /// ResumableUploadsGroup is the only group of that area.
        /// </summary>
        public const string ResumableUploadsNameConflictSchema = "drlt/2/04330400";
        public const string SchedulesConflictResolutionToggleGroup = "3d5kmpm5";
        public const string SchedulesConflictResolutionToggleSchema = "22wt/2/03330400";
        public const string SimpleUploadsGroup = "g6jk6ae4";
        public const string SimpleUploadsSchema = "po9r/2/01330600";
        /// <summary>
        /// A group with no schema named after it. The schema that follows belongs to the
        /// SimpleUploads name-conflict case, so it is not this group's pair.
        /// </summary>
        public const string SimpleUploadsCountGroup = "bcmpy4d1";
        /// <summary>
        /// Like the ResumableUploads name-conflict schema, this one has no group of its own;
        /// SimpleUploadsGroup is the group named for the SimpleUploads area.
        /// </summary>
        public const string SimpleUploadsNameConflictSchema = "ht6i/2/03330400";
        public const string StartupGroup = "ki14tvcq";
        public const string StartupSchema = "mu5l/2/02330460";
        public const string StubInstallerGroup = "a3xez2k4";
        public const string StubInstallerSchema = "ujjv/2/01330600";
        public const string StubUpdaterGroup = "4gtxhonr";
        public const string StubUpdaterSchema = "r8ia/2/01330600";
        public const string SyncEngineGroup = "1pnteikq";
        public const string SyncEngineSchema = "tjef/2/01330600";
        public const string ThisDayViewGroup = "gfgltxbd";
        public const string ThisDayViewSchema = "1uct/2/01330600";
        public const string ThisDayWidgetGroup = "0mpo5ot7";
        public const string ThisDayWidgetSchema = "m947/2/01330600";
        public const string TimeoutGroup = "1twd5ss7";
        public const string TimeoutSchema = "fcxv/2/01330600";
        public const string UniqueConstraintViolationGroup = "rzkc3bg4";
        public const string UniqueConstraintViolationSchema = "03ar/2/01330600";
        public const string UpdaterGroup = "vsj5te9n";
        public const string UpdaterSchema = "8s3l/2/01330600";
        public const string UploadFunnelGroup = "miwnufrl";
        public const string UploadFunnelSchema = "2qef/2/01330460";
        /// <summary>
        /// A second UploadFunnel pair with its own values. Both pairs stay defined side by side, so
        /// the 2 suffix marks another pair, not a replacement of the first.
        /// </summary>
        public const string UploadFunnelGroup2 = "2nue02ks";
        public const string UploadFunnelSchema2 = "1t27/2/03330460";
        public const string UploadRestartedGroup = "s2utgrbd";
        public const string UploadRestartedSchema = "zhbb/2/01330600";
        public const string WindowOpenedGroup = "989vcfdv"; // Windowopened is a reserved field
        public const string WindowOpenedSchema = "b2tj/2/01330600"; // Windowopened is a reserved field
        /// <summary>
        /// A second WindowOpened schema; like the other extra schemas, it has no group of its own,
        /// and WindowOpenedGroup is the area's only group.
        /// </summary>
        public const string WindowOpenedSchema2 = "jsfm/2/04330400"; // Windowopened is a reserved field
        public const string WorkerCrashGroup = "4mjk7abv";
        public const string WorkerCrashSchema = "d4le/2/02330460";
        public const string WorkerRestartedTooManyTimesGroup = "jovxw5qu";
        public const string WorkerRestartedTooManyTimesSchema = "kofo/2/02330460";

        // CDP schemas
        public const string FileSystemEventGroup = "d8hokfky";
        /// <summary>
        /// First schema of the CDP block; pairs here follow the same Group-then-Schema layout and
        /// suffix conventions as the block above.
        /// </summary>
        public const string FileSystemEventSchema = "jva6/2/02330460";
        public const string BackupMetricsGroup = "51qkumkr";
        public const string BackupMetricsSchema = "gpfu/2/01330600";
        /// <summary>
        /// BackupUploads gets the _Crit, _NonCrit and _Misc split, with three distinct groups and
        /// three distinct schemas.
        /// </summary>
        public const string BackupUploadsGroup_Crit = "u711987r";
        public const string BackupUploadsSchema_Crit = "4ivh/2/02330400";
        public const string BackupUploadsGroup_NonCrit = "1ncajh27";
        public const string BackupUploadsSchema_NonCrit = "i0ge/2/02330460";
        public const string BackupUploadsGroup_Misc = "sdx7x03l";
        public const string BackupUploadsSchema_Misc = "o5nb/2/02330400";
        public const string CallToActionGroup = "w5g0b34a";
        public const string CallToActionSchema = "o2a7/2/01330600";
        public const string CloudDriveAccountServiceMigrationGroup = "pneujhgb";
        public const string CloudDriveAccountServiceMigrationSchema = "b4g0/2/04330660";
        public const string ContextMenuGroup = "ozn15l7k";
        public const string ContextMenuSchema = "1adm/2/02330400";
        public const string CpuBandGroup = "kh6l3lk8";
        public const string CpuBandSchema = "qdjd/2/01330600";
        public const string DragDropGroup = "ov236hcx";
        public const string DragDropSchema = "6ntc/2/01330600";
        /// <summary>
        /// FileSystemFolderEvent is separate from FileSystemEvent at the start of this block and
        /// from FileSystemCounter in the first block; each has its own values.
        /// </summary>
        public const string FileSystemFolderEventGroup = "w9unn1me";
        public const string FileSystemFolderEventSchema = "o9w0/2/01330600";
        public const string NotificationIntentGroup = "o1xyshqb";
        public const string NotificationIntentSchema = "9dhb/2/01330600";
        public const string OutageSettingsGroup = "kfxk3b87";
        public const string OutageSettingsSchema = "4p5x/2/02330460";
        public const string SessionGroup = "vxvo1y25";
        public const string SessionSchema = "s90h/2/02330400";
        public const string SchedulesGroup = "298elpgk";
        public const string SchedulesSchema = "e9pq/2/01330600";
        public const string ThisDayWorkerGroup = "6k71cytx";
        public const string ThisDayWorkerSchema = "1nb4/2/01330600";
        public const string ThumbnailsGroup = "6c7tg6f3";
        public const string ThumbnailsSchema = "banr/2/02330460";
        public const string WeblabGroup = "h8zyqrvq";
        public const string WeblabSchema = "y7ke/2/01330600";
        /// <summary>
        /// A second Weblab schema with no group of its own; WeblabGroup is the area's only group.
        /// </summary>
        public const string WeblabNativeClientSchema = "9ecv/2/02330460";
        public const string UploadRetryReasonGroup = "iszcvz00";
        public const string UploadRetryReasonSchema = "ha53/2/01330600";
        public const string MemoriesCacheGroup = "4m3l8lqv";
        public const string MemoriesCacheSchema = "9xj3/2/04330460";
        public const string ClientPerformanceGroup = "4fqdmwn3";
        public const string ClientPerformanceSchema = "x3fz/2/02330460";
        public const string NodeChildrenGroup = "tzt5pnwi";
        public const string NodeChildrenSchema = "snla/2/04330460";
        public const string UploadReliabilityGroup = "zr8z79va";
        public const string UploadReliabilitySchema = "3svp/2/02330460";
        public const string BackupFileChangeDetectorGroup = "50o9cmr5";
        public const string BackupFileChangeDetectorSchema = "67wg/2/01330600";
        public const string BackupErrorGroup = "4ob0zdjw";
        public const string BackupErrorSchema = "h75j/2/01330600";
        public const string BackupStatusGroup = "h3jdcugo";
        public const string BackupStatusSchema = "kw8p/2/01330600";
        /// <summary>
        /// Downloads carries the three-way split plus DownloadsSchema_Misc2, a fourth schema with
        /// no matching group.
        /// </summary>
        public const string DownloadsGroup_Crit = "hmde0x37";
        public const string DownloadsSchema_Crit = "btcv/2/01330600";
        public const string DownloadsGroup_NonCrit = "8f0q3slz";
        public const string DownloadsSchema_NonCrit = "x95e/2/01330600";
        public const string DownloadsGroup_Misc = "7twdndhj";
        public const string DownloadsSchema_Misc = "53p0/2/01330600";
        /// <summary>
        /// A second _Misc schema for Downloads; DownloadsGroup_Misc remains the only _Misc group
        /// for this area.
        /// </summary>
        public const string DownloadsSchema_Misc2 = "exe2/2/03330400";
        /// <summary>
        /// DownloadError and DownloadStatus are pairs of their own, apart from the Downloads
        /// triple, in the same way as BackupError and BackupStatus and the Upload and Sync error
        /// and status pairs.
        /// </summary>
        public const string DownloadErrorGroup = "zww1vw1d";
        public const string DownloadErrorSchema = "kbio/2/01330600";
        public const string DownloadStatusGroup = "zb9zcxx3";
        public const string DownloadStatusSchema = "lz3y/2/01330600";
        public const string MultipartUploadsGroup = "mdn9g69n";
        public const string MultipartUploadsSchema = "nex7/2/01330600";
        /// <summary>
        /// Sits under the MultipartUploads name with no group of its own, like the ResumableUploads
        /// and SimpleUploads name-conflict schemas.
        /// </summary>
        public const string MultipartUploadsNameConflictSchema = "ym6i/2/04330400";
        public const string NameConflictErrorGroup = "zs0rrtwy";
        public const string NameConflictErrorSchema = "uep5/2/02330460";
        /// <summary>
        /// Performance has only _Crit and _NonCrit pairs, with no _Misc pair; ClientPerformance is
        /// a separate pair with other values.
        /// </summary>
        public const string PerformanceGroup_Crit = "krgusoaw";
        public const string PerformanceSchema_Crit = "gi2x/2/02330400";
        public const string PerformanceGroup_NonCrit = "hhtsuaq3";
        public const string PerformanceSchema_NonCrit = "mydj/2/01330400";
        /// <summary>
        /// Request has the full three-way split, and RequestSchema_Extended_NonCrit adds a second
        /// _NonCrit schema with no group of its own.
        /// </summary>
        public const string RequestGroup_Crit = "kpzczsq6";
        public const string RequestSchema_Crit = "iieh/2/01330600";
        public const string RequestGroup_NonCrit = "08iglwdt";
        public const string RequestSchema_NonCrit = "463z/2/02330460";
        public const string RequestSchema_Extended_NonCrit = "rud9/2/01330660";
        public const string RequestGroup_Misc = "fafjn39e";
        public const string RequestSchema_Misc = "5srb/2/01330600";
        /// <summary>
        /// SyncDownloads and SyncUploads are separate from the Downloads and Uploads areas and from
        /// each other, each with its own values.
        /// </summary>
        public const string SyncDownloadsGroup = "oyb6ntqr";
        public const string SyncDownloadsSchema = "s5ym/2/01330600";
        public const string SyncUploadsGroup = "m7mg6nj5";
        public const string SyncUploadsSchema = "2068/2/02330460";
        public const string SyncErrorGroup = "p22vopw3";
        public const string SyncErrorSchema = "q67b/2/01330600";
        public const string SyncOperationGroup = "rlvyjw5w";
        public const string SyncOperationSchema = "7jce/2/01330600";
        public const string SyncStatusGroup = "atny6ll8";
        public const string SyncStatusSchema = "ou2f/2/01330600";
        public const string UploadErrorGroup = "c9241ox2";
        public const string UploadErrorSchema = "am2t/2/02330400";
        /// <summary>
        /// Uploads repeats the three-way split with six distinct values; UploadError, UploadStatus,
        /// UploadReliability and UploadRetryReason are separate pairs.
        /// </summary>
        public const string UploadsGroup_Crit = "s1h60r5r";
        public const string UploadsSchema_Crit = "ibne/2/01330600";
        public const string UploadsGroup_NonCrit = "ix03u0m6";
        public const string UploadsSchema_NonCrit = "vz19/2/02330460";
        public const string UploadsGroup_Misc = "8z9a1iq2";
        public const string UploadsSchema_Misc = "v7y7/2/01330600";
        public const string UploadStatusGroup = "8dkkn0gj";
        public const string UploadStatusSchema = "m54v/2/03330400";
        public const string WebViewGroup = "uxt1pemi";
        public const string WebViewSchema = "wla9/2/03330400";
        public const string DragDropScanningGroup = "r6x2liu9";
        public const string DragDropScanningSchema = "5w8h/2/02330400";
        public const string SyncDeprecationBannerGroup = "4e2dt2tl";
        public const string SyncDeprecationBannerSchema = "jzti/2/02330460";
        public const string CloudNodeUpdaterRetrievalGroup = "blny1692";
        public const string CloudNodeUpdaterRetrievalSchema = "tnvm/2/01330460";
        public const string DesktopEnvironmentGroup = "4vogoykw";
        public const string DesktopEnvironmentSchema = "b380/2/03330460";
        public const string PostNodeExceptionGroup = "be2z496v";
        public const string PostNodeExceptionSchema = "tjrw/2/03330460";
        /// <summary>
        /// SyncToBackupMigrationBanner and SyncToBackupMigration are two separate pairs with
        /// different values.
        /// </summary>
        public const string SyncToBackupMigrationBannerGroup = "3w3ziw6a";
        public const string SyncToBackupMigrationBannerSchema = "ma2p/2/02330460";
        public const string SyncToBackupMigrationGroup = "rng5asay";
        public const string SyncToBackupMigrationSchema = "674s/2/03330460";
        public const string ShowUpsellWindowGroup = "blny1692";
        public const string ShowUpsellWindowSchema = "6zd4/2/033304c0";
        public const string LseBannerGroup = "q5ap72um";
        public const string LseBannerSchema = "38q7/2/03330460";
        public const string DriveDetailsGroup = "oqer2xkx";
        public const string DriveDetailsSchema = "glv8/2/033304c0";
        public const string WorkersStateMachineGroup = "hu5cv9nw";
        public const string WorkersStateMachineSchema = "j4rn/2/02330460";
        public const string FtueGroup = "r4f33dv0";
        public const string FtueSchema = "i9o4/2/02330460";
        public const string SqliteGroup = "uda8wzl0";
        public const string SqliteSchema = "g9ou/2/02330460";
        public const string UpsellGroup = "z86xcc38";
        public const string UpsellSchema = "c8mb/2/02330460";
        public const string QuotaManagerGroup = "y44pqn2q";
        public const string QuotaManagerSchema = "b5mn/2/02330460";
        public const string EndpointsGroup = "1vh70azl";
        public const string EndpointsSchema = "dp7d/2/04330460";
        public const string SushiGroup = "4a8la5ou";
        public const string SushiSchema = "j5jb/2/02330460";
        public const string RemoteConfigReliabilityGroup = "1az0m2kx";
        public const string RemoteConfigReliabilitySchema = "2ast/2/05330460";
        public const string CXSimplificationGroup = "e9zjfjwt";
        public const string CXSimplificationSchema = "251k/2/03330460";
        /// <summary>
        /// Last pair in the class; DesktopDatabase is separate from the CloudDriveDatabase triple
        /// in the first block and holds its own values.
        /// </summary>
        public const string DesktopDatabaseGroup = "8b6q5coq";
        public const string DesktopDatabaseSchema = "fm5d/2/03330460";
    }
}
