/*
 * Backs the onboarding page where the user turns sync on and picks a local parent folder, under
 * which a fixed-name sync folder is created. ChooseSyncFolder validates a picked folder before
 * updating ChosenFolderPath, which in turn recomputes SyncFolderPath. When the user moves on with
 * sync enabled, OnNext creates the folder and then queues the selective-sync folder choices to be
 * applied after cold boot finishes; with sync disabled it lets the flow continue without changes.
 * Business and health metrics record departures from the defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.UI.SelectiveSync;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.OnboardingWindow;

public class SyncOnboardingPageViewModel : OnboardingPageViewModel
{
    [NotNull] private readonly IFileSystem _fileSystem;
    [NotNull] private readonly IDialogService _dialogService;
    [NotNull] private readonly IOnboardingInfo _onboardingInfo;
    [NotNull] private readonly ISchedulesManager _schedulesManager;
    [NotNull] private readonly IAppSyncFolder _syncFolder;
    [NotNull] private readonly ISelectiveSyncService _selectiveSyncService;
    /// <summary>
    /// Owned by this page: Dispose disposes it and sets it to null.
    /// </summary>
    [CanBeNull] private SelectiveSyncWindowViewModel _selectiveSyncWindowViewModel;
    [NotNull] private readonly IFolderColdBootInfo _folderColdBootInfo;
    [CanBeNull] private string _chosenFolderPath;
    [CanBeNull] private string _syncFolderPath;
    private bool _isSyncEnabled;
    /// <summary>
    /// The toggle value captured by OnSelected, which OnNext compares against to detect a user
    /// change.
    /// </summary>
    private bool _initiallyEnabled;

    public SyncOnboardingPageViewModel(
        [NotNull] IFileSystem fileSystem, 
        [NotNull] IDialogService dialogService, 
        [NotNull] IOnboardingInfo onboardingInfo, 
        [NotNull] ISchedulesManager schedulesManager, 
        [NotNull] IAppSyncFolder syncFolder, 
        [NotNull] ISelectiveSyncService selectiveSyncService,
        [NotNull] SelectiveSyncWindowViewModel selectiveSyncWindowViewModel,
        [NotNull] IFolderColdBootInfo folderColdBootInfo,
        [NotNull] ICustomerSettings customerSettings)
    {
        if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
        if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
        if (onboardingInfo == null) throw new ArgumentNullException(nameof(onboardingInfo));
        if (schedulesManager == null) throw new ArgumentNullException(nameof(schedulesManager));
        if (syncFolder == null) throw new ArgumentNullException(nameof(syncFolder));
        if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
        if (selectiveSyncWindowViewModel == null) throw new ArgumentNullException(nameof(selectiveSyncWindowViewModel));
        if (folderColdBootInfo == null) throw new ArgumentNullException(nameof(folderColdBootInfo));
        if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
        _fileSystem = fileSystem;
        _dialogService = dialogService;
        _onboardingInfo = onboardingInfo;
        _schedulesManager = schedulesManager;
        _syncFolder = syncFolder;
        _selectiveSyncService = selectiveSyncService;
        _selectiveSyncWindowViewModel = selectiveSyncWindowViewModel;
        _folderColdBootInfo = folderColdBootInfo;
        // Default parent folder, kept when the sync folder setting has not been provided.
        _chosenFolderPath = fileSystem.UserPath;
        _isSyncEnabled = customerSettings.AppMode.HasFlag(AppMode.Sync);

        try
        {
            // The parent of an existing sync folder is reused, so onboarding again proposes the
            // same location.
            _chosenFolderPath = _syncFolder.Path.GetParentPath();
        }
        catch (CustomerSettingNotProvidedException)
        {
        }

        // The backing field is set directly here, so no change notification is raised for the
        // initial path.
        _syncFolderPath = ConstructSyncFolderPath(_chosenFolderPath);
    }

    public bool IsSyncEnabled { get => _isSyncEnabled; set => RaiseAndSetIfChanged(ref _isSyncEnabled, value); }

    public string ChosenFolderPath
    {
        get => _chosenFolderPath;
        set
        {
            RaiseAndSetIfChanged(ref _chosenFolderPath, value);
            // Recomputed on every set, so SyncFolderPath always follows the chosen parent:
            // D:\Files gives D:\Files\Amazon Drive.
            SyncFolderPath = ConstructSyncFolderPath(value);
        }
    }

    [CanBeNull]
    public string SyncFolderPath
    {
        get => _syncFolderPath;
        private set => RaiseAndSetIfChanged(ref _syncFolderPath, value);
    }

    [CanBeNull]
    public SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel
    {
        get => _selectiveSyncWindowViewModel;
        set => RaiseAndSetIfChanged(ref _selectiveSyncWindowViewModel, value);
    }

    public bool? SelectiveSyncWindowInitialState
    {
        get
        {
            // Returns false when no valid sync folder exists yet, and null otherwise.
            if (!_onboardingInfo.IsSyncConfigured)
                return false;

            return null;
        }
    }

    public override Task<bool> OnSelected()
    {
        _initiallyEnabled = IsSyncEnabled;
        return Task.FromResult(true);
    }

    public override Task<bool> OnNext()
    {
        // Counts one metric when the toggle differs from its value at selection, for example
        // enabled on arrival and disabled now.
        if (_initiallyEnabled != IsSyncEnabled)
        {
            App.AddBusinessMetric(BusinessMetrics.OnboardingSyncEnableDefaultChanged, 1);
        }
        
        App.AddBusinessMetric(BusinessMetrics.OnboardingToNextClick, 1, eventTag: "sync");
        
        // With sync off, nothing is created and the page completes. With sync on, the outcome of
        // folder creation decides whether the window may move on.
        return !IsSyncEnabled
            ? Task.FromResult(true)
            : ConfigureSync();
    }

    private async Task<bool> ConfigureSync()
    {
        var success = await CreateSyncFolder().ConfigureAwait(false);

        // Selective-sync choices are applied only once the folder exists. A failed creation leaves
        // them untouched and returns false.
        if (success)
        {
            await PersistChangedNodes().ConfigureAwait(false);
        }

        return success;
    }

    private async Task<bool> CreateSyncFolder()
    {
        try
        {
            // The full path, including the fixed folder name, is validated and created here, while
            // ChooseSyncFolder validates only the parent.
            var path = SyncFolderPath;

            if (!_syncFolder.ValidateCustomer(path))
            {
                await _dialogService.ShowWarning(
                    Strings.clouddrive_desktop_onboarding_folderconflict_warningheader,
                    Strings.clouddrive_desktop_onboarding_folderconflict_warningmessage)
                    .ConfigureAwait(false);

                return false;
            }

            // A parent other than the user path counts as a non-default location.
            if (ChosenFolderPath != _fileSystem.UserPath)
            {
                App.AddHealthMetric(HealthMetrics.Onboarding.NonDefaultSyncFolderChosen, 1);
                App.AddBusinessMetric(BusinessMetrics.OnboardingDefaultLocalFolderChanged, 1);
            }

            await _syncFolder.Create(path).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex.IsFilePermissionOrIOException())
        {
            // Only file permission and IO failures become a warning and a false result. Other
            // exceptions fault the task, which the view model's Next logs while staying on the
            // page.
            await _dialogService.ShowWarning(
                    Strings.clouddrive_desktop_onboarding_invalidsyncfolder_header, 
                    Strings.clouddrive_desktop_onboarding_foldernotallowed_warningmessage)
                .ConfigureAwait(false);

            return false;
        }

        return true;
    }

    public void ChooseSyncFolder()
    {
        // The dialog sequence is queued through BeginInvokeOnMainThread, so this method reports no
        // outcome; any result shows up only through ChosenFolderPath.
        BeginInvokeOnMainThread(async () =>
        {
            // Changing an existing sync folder needs explicit confirmation; any answer other than
            // the positive action cancels.
            if (_onboardingInfo.IsSyncConfigured)
            {
                var warningResult = await _dialogService.ShowModalDialog(
                        Strings.clouddrive_desktop_onboarding_syncfolder_changeexisting_header,
                        Strings.clouddrive_desktop_onboarding_syncfolder_changeexisting_warningmessage,
                        Strings.clouddrive_desktop_yes,
                        Strings.clouddrive_desktop_no);

                if (warningResult != DialogResult.PositiveActionClicked)
                    return;
            }

            var files = _dialogService.ShowFolderSelectionDialog(Strings.clouddrive_desktop_onboarding_folderconflict_folderdialogheader, ChosenFolderPath);
            // Only the first selected folder is used. A cancelled dialog gives null and leaves the
            // choice unchanged.
            string newPath = files?.FirstOrDefault();

            if (newPath == null)
                return;

            // The checks run in order: drive, customer conflict, then overlap with scheduled
            // folders. The first failure shows its warning and keeps the previous choice.
            if (!_syncFolder.ValidateDrive(newPath))
            {
                await _dialogService.ShowWarning(
                        Strings.clouddrive_desktop_onboarding_invalidsyncfolder_header,
                        Strings.clouddrive_desktop_onboarding_foldernotallowed_warningmessage);
                return;
            }

            if (!_syncFolder.ValidateCustomer(newPath))
            {
                await _dialogService.ShowWarning(Strings.clouddrive_desktop_onboarding_folderconflict_warningheader,
                        Strings.clouddrive_desktop_onboarding_folderconflict_warningmessage);
                return;
            }

            if (IsSyncFolderOverlappingWithScheduledFolders(newPath))
            {
                await _dialogService.ShowWarning(Strings.clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_header,
                        Strings.clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_warningmessage);
                return;
            }

            if (ChosenFolderPath != newPath)
            {
                App.AddHealthMetric(HealthMetrics.Onboarding.DifferentSyncFolderChosen, 1);
            }

            // Setting the property also recomputes SyncFolderPath.
            ChosenFolderPath = newPath;
        });
    }

    private bool IsSyncFolderOverlappingWithScheduledFolders(string syncPath)
    {
        // The sync path is normalized once and compared against each schedule's local path; with
        // no schedules the result is false.
        var normalizedSyncPath = syncPath.NormalizePathWithTrailingSlash();
        var scheduledFolders = _schedulesManager.ListSchedules();

        return scheduledFolders.Any(x => IsOverlappingFolder(x.LocalPath, normalizedSyncPath));
    }

    private static bool IsOverlappingFolder(string schedulePath, string normalizedSyncPath)
    {
        return schedulePath.IsOverlappingFolder(normalizedSyncPath);
    }

    private Task PersistChangedNodes()
    {
        // Changes are read at the moment of the Next click, so later edits in the selective sync
        // window are not applied.
        var changes = this._selectiveSyncWindowViewModel.GetSelectiveSyncChanges();

        // A null or empty change list skips the metric.
        if (changes.ChangedFolders?.Any() == true)
        {
            App.AddBusinessMetric(BusinessMetrics.OnboardingDefaultCloudFolderChanged, 1);
        }

        // The continuation is discarded rather than awaited, so the method returns a completed
        // task at once and the updates run after cold boot finishes.
        _=_folderColdBootInfo.ColdBootingFinished.ContinueWith(async t =>
        {
            try
            {
                // Awaiting the finished cold-boot task rethrows its failure, which is then logged
                // and skips every update.
                await t;

                // Root cloud folders are excluded first, then each changed folder is updated.
                this._selectiveSyncService.ExcludeCloudFoldersInRoot();

                foreach (var folder in changes.ChangedFolders)
                {
                    // IsChecked values of true and null both pass true, and only false passes
                    // false.
                    await _selectiveSyncService.UpdateNode(folder.Node, folder.IsChecked != false);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.ToString());
            }
        });

        return Task.FromResult(true);
    }

    private static string ConstructSyncFolderPath(string path)
    {
        // Appends the fixed folder name to the chosen parent.
        return Path.Combine(path, "Amazon Drive");
    }

    protected override void Dispose(bool disposing)
    {
        _selectiveSyncWindowViewModel?.Dispose();
        // Nulled so that a repeated Dispose does not dispose it twice.
        _selectiveSyncWindowViewModel = null;
        base.Dispose(disposing);
    }
}
