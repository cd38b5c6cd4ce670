/*
 * Runs the startup steps one after another on a thread-pool task, in the order of the Tasks list.
 * For each type it resolves an IStartupTask from Splat's Locator and awaits ShouldRun; if that
 * returns true, it awaits Run, then publishes progress through ProgressChanged. When the whole
 * sequence succeeds it sets HasRun and keeps the StartupContext in Context; on failure it passes
 * the exception to App.UnhandledException instead. The total time is recorded as a health metric
 * either way.
 */
using static Amazon.CloudDrive.StartupTasks.BootPerformanceTasks;
using static Amazon.CloudDrive.StartupTasks.MigrationTasks;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.WeblabClient;
using Amazon.CloudDrive.Services.Diagnostics;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Quota;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Workers;
using Autofac;
using Newtonsoft.Json;
using Splat;
using System;
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public static class StartupTaskManager
    {
        /// <summary>
        /// OnNext is called from the startup task, so subscribers receive progress on that
        /// thread-pool thread.
        /// </summary>
        private static Subject<double> _progressChanged = new Subject<double>();

        /// <summary>
        /// The list order is the execution order: each step starts only after the previous step's
        /// ShouldRun and Run have completed. Every entry must resolve from the locator to an
        /// IStartupTask, or startup stops at that entry.
        /// </summary>
        private static readonly Type[] Tasks =
        {
            typeof (StartBootStopwatchTask),
            typeof(ClearWorkersTask),
            typeof(NetworkAvailabilityTask),
            typeof(SessionPingTask),            
            typeof (CrashUploaderTask),
            typeof(WorkerTask<AppUpdaterWorker>),
            typeof(WorkerTask<AppKillSwitchWorker>),
            typeof(WorkerTask<OutageSettingsWorker>),
            typeof(WorkerTask<AppSettingsWorker>),
            typeof(WorkerTask<OutageSettingsWorker>),
            typeof(WorkerTask<FeedbackCampaignSettingsWorker>),
            typeof(KillAppIfOsUnsupportedTask),
            typeof(WorkerTask<WeblabDesktopClient>),
            typeof(ServiceAvailabilityTask),
            typeof (UnregisteredUserCacheCleaningTask),
            typeof(WarmUpTask<IWindowManager>),
            typeof(AppIconTask.StartAppIcon),
            typeof(LoginTask),
            typeof(CustomerAutofacRegistrationTask),
            typeof(LaunchStartupWindowTask),
            typeof(StartWindowLaunchedStopwatchTask),
            typeof(WorkerTask<AccessTokenWorker>),
            typeof(CustomerEndpointsReachabilityTestTask),
            typeof(WorkerTask<LogoutUnsupportedMarketplacesWorker>),
            typeof(CustomerDeviceRegistrationTask),
            typeof(InitializeWeblabCacheStartupTask),
            typeof (UpdateWeblabCacheStartupTask),
            typeof (EnsureSyncFolderIsValidTask),
            typeof(DeleteSyncDatabaseTask),
            typeof(InitializeDatabasesTask),
            typeof(IsColdBootTask),
            typeof(ColdBootFoldersTask),
            typeof(EnsureRootNodeIsInCloudAndSyncDatabasesTask),
            typeof(ExcludeCloudFoldersInRootTask),
            typeof(StartAppStateMachineTask),
            typeof (WorkerTask<EventHandlerWorker>),
            typeof(EnableBackupModeTask),  
            typeof(StartOnboardingStopwatchTask),            
            typeof(WorkflowManagerTask<OnboardingWorkflowManager>),
            typeof(StopOnboardingStopwatchTask),
            typeof(InitializeIconOverlayTask),
            typeof(WorkerTask<CrashReporterWorker>),
            typeof(WorkerWarmupTask<SyncWorker>),
            typeof(ReuploadNodeHandlerStartupTask),
            typeof(WorkerTask<CloudDriveGetChangesWorker>),
            typeof(WorkerTask<FileScannerService>),
            typeof(WorkerTask<ManualDownloaderWorker>),
            typeof(WorkerTask<BackupWatcherWorker>),
            typeof(WorkerTask<BackupScannerWorker>),
            typeof(WorkerTask<AppPerformanceService>),
            typeof(WorkerTask<ThumbnailWorker>),
            typeof(WorkerTask<BackupMetricsWorker>),
            typeof(WorkerTask<CheckProgressWorker>),
            typeof(WorkerTask<WeblabCacheWorker>),
            typeof(WorkerTask<QuotaManager>),
            typeof(WorkerTask<Services.PopupNotificationCenter.NotificationsWorker>),
            typeof(ReupdateBackupsTask),
            typeof(BackfillNodeCoversTask),
            typeof(BackfillHiddenNodesTask),
            typeof(AppIconTask.StartShowingFullMenu),
            typeof(WorkerTask<CloudDriveAccountRefreshWorker>),
            typeof(InstallAutoplayTask),  
            typeof(UploadArgStartupTask),
            typeof(DatabaseOptimizeTask),  
            typeof(ShowFtueStartupTask),
            typeof(ShowSyncFolderStartupTask),
            typeof(ShowDriveWindowStartupTask),
            typeof(ShowReleaseNotesWindowTask),           
            typeof(StartupCompleteTask),
            typeof(ProcessContextMenuPathsTask)
        };

        /// <summary>
        /// Set only after every step has finished without an unhandled fault; it stays false if
        /// startup stopped early.
        /// </summary>
        public static bool HasRun { get; private set; }
        /// <summary>
        /// Assigned only when startup succeeds; a failed run leaves it untouched.
        /// </summary>
        public static StartupContext Context { get; private set; }
        public static IObservable<double> ProgressChanged => _progressChanged;

        public static Task Run(StartupContext args)
        {
            _ = args ?? throw new ArgumentNullException(nameof(args));
#pragma warning disable

            var totalTasks = Tasks.Length;
            var sw = Stopwatch.StartNew();
            // Task.Run unwraps the async lambda, so the continuation below sees the loop's own
            // completion or exception.
            var task = Task.Run(async () =>
            {
                for (var i = 0; i < totalTasks; i++)
                {
                    var type = Tasks[i];
                    App.Logger.Information("running {0}", type);
                    // Each step is resolved only when its turn comes, so its dependencies are
                    // built after all earlier steps have finished.
                    var startupTask = (IStartupTask)Locator.Current.GetService(type);
                    // A missing registration is logged as fatal and thrown, which ends the loop
                    // and skips every later step.
                    if (startupTask == null)
                    {
                        var msg = $"The type {type.Name} was not hooked up in AutoFac.";
                        App.Logger.Fatal(msg);
                        throw new NotImplementedException(msg);
                    }

                    // For StartupTask subclasses, Run absorbs failures of InternalRun, so one
                    // failing step does not stop the sequence, while a faulted ShouldRun is
                    // rethrown by await and ends it.
                    if (await startupTask.ShouldRun(args)) await startupTask.Run(args);
                    // Progress is reported for skipped steps too and counts only the steps before
                    // this one: with 4 types the values are 0, 0.25, 0.5 and 0.75, so 1.0 is never
                    // published.
                    _progressChanged.OnNext((double)i / totalTasks);
                    startupTask = null;
                }
            }).ContinueWith(t =>
            {
                // t.Exception is an AggregateException that wraps whatever ended the loop.
                if (t.Exception != null)
                {
                    App.UnhandledException(t.Exception);
                }
                else
                {
                    HasRun = true;
                    Context = args;
                }

                // Recorded on success and on failure, measured from the call to Run until the loop
                // ended.
                App.AddHealthMetric(HealthMetrics.Performance.StartupTaskManagerTime, sw.ElapsedMilliseconds);
            });
#pragma warning restore

            return task;
        }
    }
}
