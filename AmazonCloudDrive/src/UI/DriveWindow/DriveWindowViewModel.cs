/*
 * Backs the main drive window and decides which tab is shown. It holds the restore, backup and
 * sync tab view models, the navigation menu, the banners, the uploads view and the drag-drop
 * overlay, all passed in through the constructor. SetSelectedScreen is the only method here that
 * changes the shown tab: it maps a Screen value to a tab, mirrors the value into the menu through
 * ActiveTab, and sets each tab's IsSelected flag. The constructor reads two experiment flags once.
 * Dropped-file events are counted in metrics on a background scheduler until Dispose, which also
 * disposes the three tab view models.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ModalWindow;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DragDrop;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.LseBanner;
using Amazon.CloudDrive.UI.NavigationMenu;
using Amazon.CloudDrive.UI.SyncDeprecationBanner;
using Amazon.CloudDrive.UI.SyncToBackupMigrationBanner;
using Screen = Amazon.CloudDrive.UI.DriveWindow.Screen;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public struct DriveWindowParams
    {
        /// <summary>
        /// Default opens the backup screen with an unknown launch source and the All transfer
        /// filter, and leaves ThisDaySelectedYear at 0.
        /// </summary>
        public static DriveWindowParams Default => new DriveWindowParams
        {
            InitialScreen = Screen.Backup,
            LaunchSource = DriveWindowLaunchSource.Unknown,
            TransferItemFilter = global::Amazon.CloudDrive.UI.TransferItemFilter.All
        };

        public Screen InitialScreen { get; set; }

        public DriveWindowLaunchSource LaunchSource { get; set; }

        /// <summary>
        /// Nullable so a caller can leave the filter unset; Default sets it to All.
        /// </summary>
        public TransferItemFilter? TransferItemFilter { get; set; }

        public int ThisDaySelectedYear { get; set; }
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class DriveWindowViewModel : ReactiveLiteObject
    {
        public const string EventTag = "DriveWindow";
        /// <summary>
        /// Owns the dropped-files subscription, so disposing it stops further drop metrics.
        /// </summary>
        private readonly CompositeDisposable _scope;
        /// <summary>
        /// Backs ActiveTab and keeps the enum's default value until SetSelectedScreen first runs.
        /// </summary>
        private Screen _activeScreen;
        private TabScreenViewModel _selectedScreen;
        private bool _shouldShowSyncTab;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        private readonly IAppSettings _appSettings;
        public IGlobalBackupTransferState GlobalBackupTransferState { get; }
        /// <summary>
        /// Set only in the constructor, so a change in the experiment treatment affects only a view
        /// model built afterwards.
        /// </summary>
        public bool EnableCXUploadSimplification { get; }

        public bool EnableAboutViewSimplification { get; }

        public DriveWindowViewModel(
            [AssertNotNull]RestoreTabViewModel restoreTabViewModel,
            [AssertNotNull]BackupScreenViewModel backupScreenViewModel,
            [AssertNotNull]SyncStatusTabViewModel syncStatusTabViewModel,
            [AssertNotNull]MenuViewModel menuViewModel,
            [AssertNotNull]IAccountInfo accountInfo,
            [AssertNotNull]IAppStatus appStatus,
            [AssertNotNull]DragDropViewModel dragDropViewModel,
            [AssertNotNull]LseBannerViewModel lseBannerViewModel,
            [AssertNotNull]SyncDeprecationBannerViewModel syncDeprecationBannerViewModel,
            [AssertNotNull]SyncToBackupMigrationBannerViewModel syncToBackupMigrationBannerViewModel,
            [AssertNotNull]UploadsViewModel uploadsViewModel,
            [AssertNotNull]IEventService eventService,
            [AssertNotNull]ISchedulers schedulers,
            [AssertNotNull]PauseTransferActivityCommand pauseCommand,
            [AssertNotNull]ResumeTransferActivityCommand resumeCommand,
            [AssertNotNull]IRemoteExperimentHelper remoteExperimentHelper,
            [AssertNotNull]IAppSettings appSettings,
            [AssertNotNull]IGlobalBackupTransferState globalBackupTransferState)
        {
            DragDropOverlayViewModel = dragDropViewModel;
            AccountInfo = accountInfo;
            AppStatus = appStatus;
            RestoreTabViewModel = restoreTabViewModel;
            BackupScreenViewModel = backupScreenViewModel;
            SyncTabViewModel = syncStatusTabViewModel;
            NavMenuViewModel = menuViewModel;
            LseBannerViewModel = lseBannerViewModel;
            SyncDeprecationBannerViewModel = syncDeprecationBannerViewModel;
            SyncToBackupMigrationBannerViewModel = syncToBackupMigrationBannerViewModel;
            UploadsViewModel = uploadsViewModel;
            TransfersPauseCommand = pauseCommand;
            TransfersResumeCommand = resumeCommand;
            // The command can always execute. Each run records one click metric and then publishes
            // an intent for the manage-storage link.
            BuyMoreStorageCommand = new DelegateCommand(_ =>
            {
                App.AddBusinessMetric(BusinessMetrics.BuyMoreStorageButtonClicked, 1, EventTag);
                eventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage));
            }, _ => true);

            // Restore is the shown tab until SetSelectedScreen is called, even though
            // DriveWindowParams.Default names Backup. No tab's IsSelected flag is set here.
            SelectedScreen = RestoreTabViewModel;

            _scope = new CompositeDisposable();

            _remoteExperimentHelper = remoteExperimentHelper;
            _appSettings = appSettings;

            // This is an exact string comparison: only a treatment equal to T1 turns the flag on,
            // and any other value, including null, leaves it false.
            EnableCXUploadSimplification =
                _remoteExperimentHelper.GetTreatment(_appSettings.EnableCXUploadSimplification) ==
                        "T1";

            EnableAboutViewSimplification =
                _remoteExperimentHelper.GetTreatment(_appSettings.EnableAboutViewSimplification) ==
                        "T1";

            GlobalBackupTransferState = globalBackupTransferState;

            // The handler runs on the task-pool scheduler, off the UI thread, and the subscription
            // is held in _scope so that Dispose ends it.
            eventService
                .OfType<FilesDroppedEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(FilesDroppedHandler)
                .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            // Stops the dropped-files subscription first, then disposes only the three tab view
            // models. The other injected view models are not disposed here.
            _scope.Dispose();
            RestoreTabViewModel.Dispose();
            BackupScreenViewModel.Dispose();
            SyncTabViewModel.Dispose();
            base.Dispose(disposing);
        }

        public bool ShouldShowSyncTab
        {
            get => _shouldShowSyncTab;
            set => this.RaiseAndSetIfChanged(ref _shouldShowSyncTab, value);
        }

        public TabScreenViewModel SelectedScreen
        {
            get => _selectedScreen;
            set => this.RaiseAndSetIfChanged(ref _selectedScreen, value);
        }

        public Screen ActiveTab
        {
            get => _activeScreen;
            // The menu's SelectedScreen is assigned on every set, even when the value is unchanged
            // and no change notification is raised.
            private set
            {
                this.RaiseAndSetIfChanged(ref _activeScreen, value);

                NavMenuViewModel.SelectedScreen = value;
            }
        }

        public ICommand TransfersPauseCommand { get; }

        public ICommand TransfersResumeCommand { get; }

        public ICommand BuyMoreStorageCommand { get; }

        public bool SelectedScreenChangedDueToStatusWindowLaunch { get; set; }

        public RestoreTabViewModel RestoreTabViewModel { get; }

        public BackupScreenViewModel BackupScreenViewModel { get; }

        public SyncStatusTabViewModel SyncTabViewModel { get; }

        public MenuViewModel NavMenuViewModel { get; }

        public LseBannerViewModel LseBannerViewModel { get; }

        public SyncDeprecationBannerViewModel SyncDeprecationBannerViewModel { get; }

        public SyncToBackupMigrationBannerViewModel SyncToBackupMigrationBannerViewModel { get; }

        public UploadsViewModel UploadsViewModel { get; }

        public IAccountInfo AccountInfo { get; }

        public IAppStatus AppStatus { get; }

        /// <summary>
        /// Restore, Backup and Sync map to their own tabs. FolderPicker opens the restore tab with
        /// its folder picker, and any other value falls back to the restore tab.
        /// </summary>
        public void SetSelectedScreen(Screen screen)
        {
            // Set before the switch so the menu follows the requested screen; the FolderPicker
            // case overrides it below.
            ActiveTab = screen;

            switch (screen)
            {
                case Screen.Restore:
                    SelectedScreen = RestoreTabViewModel;
                    break;

                case Screen.Backup:
                    SelectedScreen = BackupScreenViewModel;
                    break;

                case Screen.Sync:
                    SelectedScreen = SyncTabViewModel;
                    break;

                case Screen.FolderPicker:
                    // FolderPicker has no tab of its own, so ActiveTab is reset to Restore and the
                    // menu receives FolderPicker and then Restore. ShowFolderPicker is only set to
                    // true here and is never cleared in this class.
                    ActiveTab = Screen.Restore;
                    RestoreTabViewModel.ShowFolderPicker = true;
                    SelectedScreen = RestoreTabViewModel;
                    break;

                default:
                    SelectedScreen = RestoreTabViewModel;
                    break;
            }

            // Recomputed after the switch so that exactly one of the three tabs is selected. For
            // example, SetSelectedScreen(Screen.FolderPicker) leaves Restore selected and Backup
            // and Sync deselected.
            BackupScreenViewModel.IsSelected = SelectedScreen == BackupScreenViewModel;
            RestoreTabViewModel.IsSelected = SelectedScreen == RestoreTabViewModel;
            SyncTabViewModel.IsSelected = SelectedScreen == SyncTabViewModel;
        }

        public DragDropViewModel DragDropOverlayViewModel { get; }
        public IModalViewModel ModalViewModel { get; set; }

        /// <summary>
        /// Runs on a task-pool thread and reads ActiveTab there. It records the dropped path count
        /// twice: as a health metric pivoted by tab, and as a business metric tagged with the
        /// event's option tag and the tab name.
        /// </summary>
        private void FilesDroppedHandler(FilesDroppedEvent dropEvent)
        {
            App.AddHealthMetricWithPivot(HealthMetrics.DragDrop.PathsCount, ActiveTab, dropEvent.Count);
            App.AddBusinessMetric(BusinessMetrics.BackedUpSuccessBytes, dropEvent.Count, dropEvent.OptionTag, ActiveTab.ToString());
        }
    }
}
