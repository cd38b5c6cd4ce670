/*
 * Drives the new-folder form shown in a window or sheet. Create trims and validates the name,
 * shows the spinner, and asks the storage service to create the folder under the given parent. It
 * then records the folder with the selective sync service, closes, and pushes the new node id to
 * FolderCreation. Failures are logged and shown on the form as a name-conflict or generic message.
 * Cancel just closes.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using ReactiveUI;
using Splat;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews;

public class CreateCloudFolderViewController : NSViewController
{
    private CompositeDisposable _scope;
    private readonly ICloudDriveStorageService _storageService;
    private readonly ISelectiveSyncService _selectiveSyncService;
    
    private readonly string _parentNodeId;
    
    public IObservable<string> FolderCreation => _folderCreationSubject;
    private Subject<string> _folderCreationSubject; // Used to return the new folder's node-id on success

    public CreateCloudFolderViewController(string parentNodeId)
    {
        _folderCreationSubject = new Subject<string>();
        _storageService = Locator.Current.GetService<ICloudDriveStorageService>();
        _selectiveSyncService = Locator.Current.GetService<ISelectiveSyncService>();
        _parentNodeId = parentNodeId;
        // The view must be assigned before WireEvents, which subscribes through the typed View
        // property.
        base.View = new CreateCloudFolderView();
        WireEvents();
    }

    private void WireEvents()
    {
        _scope = new CompositeDisposable();

        View.CreateClicked.ObserveOn(RxApp.MainThreadScheduler).Subscribe(
            _ =>
            {
                Create();
            }).WithScope(_scope);

        View.CancelClicked.ObserveOn(RxApp.MainThreadScheduler).Subscribe(
            _ =>
            {
                Close();
            }).WithScope(_scope);
    }

    private async Task Create()
    {
        var folderName = View.FolderName.Trim();
        if (!ValidateInput(folderName))
        {
            return;
        }

        // Loading marshals to the main thread, which lets the finally block stop the spinner from
        // whatever thread the await resumed on.
        View.Loading(true);

        try
        {
            var folderNode = await _storageService.CreateFolder(folderName,
                _parentNodeId);
            // Reached only when CreateFolder succeeded, using the node it returned.
            _selectiveSyncService.UpdateNode(folderNode, false, ExcludedFolderReason.ManualUpload);

            // Close runs before OnNext, so subscribers receive the node id after the sheet has
            // ended.
            InvokeOnMainThread(() =>
            {
                Close();
                _folderCreationSubject.OnNext(folderNode.NodeId);
            });
        }
        catch (Exception ex)
        {
            var transferError = ex.ToTransferError();
            App.Logger.Error(ex, $"Failed to create a folder with name: {folderName} under parent node-id {_parentNodeId} | TransferError: {transferError}");

            InvokeOnMainThread(() =>
            {
                // A CloudDriveNodeConflict shows the name-conflict text and any other failure
                // shows the generic text; the form stays open so the user can retry.
                View.StatusLabelText = transferError == TransferError.CloudDriveNodeConflict
                    ? Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errornameconflict
                    : Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errorgeneric;
            });
        }
        finally
        {
            View.Loading(false);
        }
    }

    private void Close()
    {
        // When shown as a sheet it is ended on its parent first, then the window closes; both
        // steps are skipped if the view has no window.
        View.Window?.SheetParent?.EndSheet(View.Window);
        View.Window?.Close();
    }

    /// <summary>
    /// Checks run in order and the first failure sets its message and returns false: empty after
    /// trimming, longer than 280 characters, then any character from
    /// InvalidCloudDriveFolderNameCharacters. A 280-character name passes the length check and 281
    /// fails.
    /// </summary>
    private bool ValidateInput(string folderName)
    {
        if (string.IsNullOrWhiteSpace(folderName))
        {
            View.StatusLabelText = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errornoinput;
            return false;
        }

        if (folderName.Length > 280)
        {
            View.StatusLabelText = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errornametoolong;
            return false;
        }

        if (folderName.IndexOfAny(Constants.InvalidCloudDriveFolderNameCharacters) != -1)
        {
            View.StatusLabelText = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errorinvalidcharacters;
            return false;
        }

        return true;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _scope?.Dispose();
            _folderCreationSubject?.Dispose();
        }

        _scope = null;
        // After disposal FolderCreation returns null.
        _folderCreationSubject = null;

        base.Dispose(disposing);
    }
    
    /// <summary>
    /// The cast holds because the constructor assigns a CreateCloudFolderView to base.View.
    /// </summary>
    public new CreateCloudFolderView View => (CreateCloudFolderView)base.View;
}
