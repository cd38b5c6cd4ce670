/*
 * View model for a first-run folder picker. It keeps an observable list of folders scheduled for
 * backup, seeded with the Pictures and Videos folders when they are available. Users add folders
 * through a folder-selection dialog and remove them after a confirmation dialog. Every addition
 * goes through AddSelectedFolder, which ignores duplicates, refuses a folder nested inside a
 * listed one, and replaces listed folders nested inside the new one, warning the user in the last
 * two cases. Add and remove failures are caught and recorded as health metrics instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using DynamicData.Kernel;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.FtueWindow;

public class FtueFolderListViewModel : ReactiveLiteObject
{
    private readonly IHealthMetricService _healthMetricService;

    private readonly IBusinessMetricService _businessMetricService;

    private readonly IDialogService _dialogService;

    /// <summary>
    /// Backs SelectFolderDialogOpen and is true only while the folder-selection dialog is showing.
    /// </summary>
    private bool _selectFolderDialogOpen;

    private readonly IFolderManager _folderManager;

    private const string EventTag = "FtueFolderListView";

    public FtueFolderListViewModel(IHealthMetricService healthMetricService, IBusinessMetricService businessMetricService,
        IDialogService dialogService, IFolderManager folderManager)
    {
        if (healthMetricService == null)
        {
            throw new ArgumentNullException("healthMetricService", "[NullGuard] healthMetricService is null.");
        }
        if (businessMetricService == null)
        {
            throw new ArgumentNullException("businessMetricService", "[NullGuard] businessMetricService is null.");
        }
        if (dialogService == null)
        {
            throw new ArgumentNullException("dialogService", "[NullGuard] dialogService is null.");
        }
        if (folderManager == null)
        {
            throw new ArgumentNullException("folderManager", "[NullGuard] folderManager is null.");
        }
        _healthMetricService = healthMetricService;
        _businessMetricService = businessMetricService;
        _dialogService = dialogService;
        _folderManager = folderManager;
        // The list must exist before the default folders are added to it below.
        ScheduledFolderList = new ObservableCollection<DefaultFolderViewModel>();
        PicturesFolder = new DefaultFolderViewModel(folderManager, FolderType.Pictures);
        VideosFolder = new DefaultFolderViewModel(folderManager, FolderType.Videos);
        // Only available default folders are pre-selected, and AddSelectedFolder builds new view
        // model instances from their paths rather than listing PicturesFolder or VideosFolder
        // themselves.
        if (PicturesFolder.Available)
        {
            AddSelectedFolder(PicturesFolder.Path);
        }
        if (VideosFolder.Available)
        {
            AddSelectedFolder(VideosFolder.Path);
        }
        OpenFileExplorerCommand = new DelegateCommand(_ =>
        {
            // A cancelled dialog yields null, which AddSelectedFolder ignores.
            AddSelectedFolder(SelectFromFileExplorer());
        });
    }

    public ObservableCollection<DefaultFolderViewModel> ScheduledFolderList
    {
        get;
    }

    public ICommand OpenFileExplorerCommand
    {
        get;
    }

    public DefaultFolderViewModel PicturesFolder
    {
        get;
    }

    public DefaultFolderViewModel VideosFolder
    {
        get;
    }

    public bool SelectFolderDialogOpen
    {
        get
        {
            return _selectFolderDialogOpen;
        }
        set
        {
            // Raises a change notification only when the value actually changes.
            this.RaiseAndSetIfChanged(ref _selectFolderDialogOpen, value, "SelectFolderDialogOpen");
        }
    }

    public void AddSelectedFolder([CanBeNull] string selectedFolderFullPath)
    {
        try
        {
            if (selectedFolderFullPath == null)
            {
                return;
            }
            // Built before the checks so that its Name is available for the warning messages.
            var defaultFolderViewModel = new DefaultFolderViewModel(_folderManager, _folderManager.GetFolderType(selectedFolderFullPath), selectedFolderFullPath);
            // Trailing separators are trimmed on both sides, so "C:\Photos\" and "C:\Photos"
            // compare equal, and every comparison ignores case.
            var newFolderPath = selectedFolderFullPath.TrimEnd('\\', '/');
            var replacedChildren = false;
            // Iterates over a snapshot because matching entries are removed from the collection
            // inside the loop.
            foreach (var item in ScheduledFolderList.ToList())
            {
                var itemPath = item.Path.TrimEnd('\\', '/');
                // An exact duplicate is dropped silently, with no warning or metric.
                if (itemPath.Equals(newFolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                // Appending the separator keeps sibling prefixes apart. With a new folder of
                // "C:\Photos", a listed "C:\Photos\2020" is removed as a child, while
                // "C:\PhotosOld" is not.
                if (itemPath.StartsWith(newFolderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    ScheduledFolderList.Remove(item);
                    replacedChildren = true;
                }
                else if (newFolderPath.StartsWith(itemPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    // The new folder lies inside a listed folder, so the user is warned and
                    // nothing is added.
                    var warningTitle = Strings.clouddrive_desktop_ftue_child_folder_warning_title;
                    var warningMessage = string.Format(Strings.clouddrive_desktop_ftue_child_folder_warning_message, defaultFolderViewModel.Name, item.Name);
                    RenderCustomerWarning(warningTitle, warningMessage);
                    return;
                }
            }
            // Listed children were replaced by their new parent, and the user is told after the
            // loop finishes.
            if (replacedChildren)
            {
                var parentWarningTitle = Strings.clouddrive_desktop_ftue_parent_folder_warning_title;
                var parentWarningMessage = string.Format(Strings.clouddrive_desktop_ftue_parent_folder_warning_message, defaultFolderViewModel.Name);
                RenderCustomerWarning(parentWarningTitle, parentWarningMessage);
            }
            // Metrics are recorded only when the folder is actually added.
            _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.FolderAdded);
            _businessMetricService.AddBusinessMetric(BusinessMetrics.FolderAdded, 1L, "FtueFolderListView");
            ScheduledFolderList.Add(defaultFolderViewModel);
        }
        catch (Exception)
        {
            // Any exception, including one from GetFolderType or the view model constructor, is
            // swallowed and reported as FailToAddFolder.
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Ftue.FolderListErrorInFTUE, Pivots.FTUEFolderListErrorType.FailToAddFolder);
        }
    }

    [UsedImplicitly]
    public Task RemoveFromFolderList(DefaultFolderViewModel selectedFolder)
    {
        // This check runs synchronously, so the ArgumentNullException reaches the caller directly
        // instead of being stored in the returned task.
        if (selectedFolder == null)
        {
            throw new ArgumentNullException("selectedFolder", "[NullGuard] selectedFolder is null.");
        }
        return RemoveFromFolderListHelper(selectedFolder);
    }

    private string SelectFromFileExplorer()
    {
        // The flag is raised around the blocking dialog call so that the view can react while the
        // dialog is open.
        SelectFolderDialogOpen = true;
        var selectedPaths = _dialogService.ShowFolderSelectionDialog(Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title);
        SelectFolderDialogOpen = false;
        if (selectedPaths == null)
        {
            return null;
        }
        // Only the first selected path is used, and an empty selection yields null.
        return selectedPaths.FirstOrDefault();
    }

    /// <summary>
    /// Because this is async void, callers continue without waiting for the user to dismiss the
    /// warning.
    /// </summary>
    private async void RenderCustomerWarning([NotNull] [Localizable(false)] string warningTitle, [NotNull] [Localizable(false)] string warningMessage)
    {
        await _dialogService.ShowWarning(warningTitle, warningMessage).ConfigureAwait(continueOnCapturedContext: false);
    }

    private async Task RemoveFromFolderListHelper([NotNull] DefaultFolderViewModel selectedFolder)
    {
        try
        {
            // Any result other than NegativeActionClicked goes on to remove the folder.
            var dialogResult = await _dialogService.ShowModalDialog(Strings.clouddrive_desktop_ftue_remove_folder_dialog_title, string.Format(Strings.clouddrive_desktop_ftue_remove_folder_dialog_body, selectedFolder.Path), Strings.clouddrive_desktop_errorwindow_notfounderrorcta, Strings.clouddrive_desktop_cancel);
            if (dialogResult != DialogResult.NegativeActionClicked)
            {
                // The entry is matched by case-insensitive path rather than by reference, so it
                // may be a different instance from selectedFolder; trailing separators are not
                // trimmed here.
                var item = ScheduledFolderList.FirstOrOptional((DefaultFolderViewModel x) => x.Path.Equals(selectedFolder.Path, StringComparison.OrdinalIgnoreCase));
                if (item.HasValue && ScheduledFolderList.Remove(item.Value))
                {
                    _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.FolderRemoved);
                    _businessMetricService.AddBusinessMetric(BusinessMetrics.FolderRemoved, 1L, "FtueFolderListView");
                    ScheduledFolderList.Remove(selectedFolder);
                }
            }
        }
        catch (Exception)
        {
            // The failure is reported as FailToRemoveFolder and swallowed, so the returned task
            // still completes normally.
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Ftue.FolderListErrorInFTUE, Pivots.FTUEFolderListErrorType.FailToRemoveFolder);
        }
    }

    public void RecordShownMetrics()
    {
        // Records one metric per call.
        _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.FolderListShownInFTUE);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // List entries are separate instances from PicturesFolder and VideosFolder, so both
            // sets are disposed.
            foreach (var scheduledFolder in ScheduledFolderList)
            {
                scheduledFolder?.Dispose();
            }
            ScheduledFolderList.Clear();
            PicturesFolder?.Dispose();
            VideosFolder?.Dispose();
        }
        // The base class is disposed whether or not managed disposal ran.
        base.Dispose(disposing);
    }
}
