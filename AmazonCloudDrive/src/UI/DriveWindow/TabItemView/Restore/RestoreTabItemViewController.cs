/*
 * Hosts the restore tab, stacking a choose-restore-type view and a transfer-items view that both
 * fill the tab, and shows one of them according to the view model's TabState. When the user picks
 * a download type, or the view model sets ShowFolderPicker, a folder or album picker is laid over
 * the tab. Each picker's button subscriptions go into _cloudPickerScope, which is disposed when
 * that picker closes. Tab-level subscriptions live in _scope until Dispose. Closing a picker
 * clears ForceEmptyState and recomputes whether the choose view is visible.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using ReactiveUI;
using Splat;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;
using Serilog.Events;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore;

public class RestoreTabItemViewController : NSViewController
{
    /// <summary>
    /// Sent as the event tag with the business metric when the album picker opens; the folder
    /// picker's click metric uses a different tag.
    /// </summary>
    private const string _eventTag = "AlbumPicker";

    private readonly RestoreTabViewModel _restoreTabViewModel;
    /// <summary>
    /// Resolved from the service locator when a picker opens; ShowFolderPicker resolves it every
    /// time, while ShowAlbumPicker reuses an existing instance.
    /// </summary>
    private CloudDriveDownloadViewModel _restorePickerViewModel;
    /// <summary>
    /// Holds the tab-level subscriptions made in WireEvents; disposed in Dispose.
    /// </summary>
    private CompositeDisposable _scope;

    /// <summary>
    /// Holds the open picker's button subscriptions; a Show method replaces it and the matching
    /// Close method disposes it and sets it to null.
    /// </summary>
    private CompositeDisposable _cloudPickerScope;
    private ChooseRestoreTypeViewController _chooseRestoreTypeViewController;
    private RestoreTransferItemsViewController _restoreTabMainViewController;

    private FolderPickerViewController _folderPickerViewController;
    private AlbumPickerViewController _albumPickerViewController;

    private NSView _chooseRestoreTypeView;
    private NSView _mainView;
    /// <summary>
    /// Constraints pinning the current picker's view to fill the tab; cleared when the picker
    /// closes.
    /// </summary>
    private NSLayoutConstraint[] _cloudPickerConstraints;

    private readonly  DriveWindowViewModel _driveWindowViewModel; 

    public RestoreTabItemViewController(RestoreTabViewModel restoreTabViewModel)
    {
        _restoreTabViewModel = restoreTabViewModel ?? throw new ArgumentNullException(nameof(restoreTabViewModel));
        // Resolved through Splat; Initialize reads its EnableCXUploadSimplification flag straight
        // away.
        _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
        Initialize();
    }

    private void Initialize()
    {
        // View must be assigned before CreateAndAddViews, which adds subviews and constraints to
        // it.
        View = new DriveTabItemView { Identifier = nameof(RestoreTabItemViewController)};
        if (_driveWindowViewModel.EnableCXUploadSimplification)
        {
            View.SetBackgroundColor(NSColor.Clear);
        }
        // Views are created before WireEvents because its handlers touch _chooseRestoreTypeView
        // and _mainView.
        CreateAndAddViews();
        WireEvents();
    }

    private void CreateAndAddViews()
    {
        _chooseRestoreTypeViewController = new ChooseRestoreTypeViewController(_restoreTabViewModel);
        _chooseRestoreTypeView = _chooseRestoreTypeViewController.View;

        _restoreTabMainViewController = new RestoreTransferItemsViewController(_restoreTabViewModel);
        _mainView = _restoreTabMainViewController.View;

        View.AddSubview(_chooseRestoreTypeView);
        View.AddSubview(_mainView);
        // Both child views fill the whole tab and overlap, so visibility alone decides which one
        // shows.
        View.AddConstraints(_chooseRestoreTypeView.FillingView(View));
        View.AddConstraints(_mainView.FillingView(View));
    }

    private void WireEvents()
    {
        _scope = new CompositeDisposable();

        // StartWith pushes the current TabState so visibility is right at once, not only after the
        // first change. EmptyState shows the choose view and hides the main view, MainTab does the
        // reverse, and any other state hides both.
        _restoreTabViewModel
            .ObservableForPropertyValue(x => x.TabState)
            .StartWith(_restoreTabViewModel.TabState)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(tabState =>
            {
                _chooseRestoreTypeView.Hidden = tabState != DriveWindowTabState.EmptyState;
                _mainView.Hidden = tabState != DriveWindowTabState.MainTab;
            })
            .WithScope(_scope);

        _chooseRestoreTypeViewController.DownloadFilesAndFoldersButton
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                ShowFolderPicker();
                // The choose view is hidden after the picker is added, so the picker becomes the
                // visible content.
                _chooseRestoreTypeView.Hidden = true;
            })
            .WithScope(_scope);

        var downloadAlbumsButton = _chooseRestoreTypeViewController.DownloadAlbumsButton;
        // When the choose controller exposes no album button, no album option is wired.
        if (downloadAlbumsButton != null)
        {
            downloadAlbumsButton
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                ShowAlbumPicker();
                _chooseRestoreTypeView.Hidden = true;
            })
            .WithScope(_scope);
        }

        // Only sets ForceEmptyState on the view model; visibility then changes through the
        // TabState subscription if the state changes.
        _restoreTabMainViewController.DownloadMoreClicked
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => _restoreTabViewModel.ForceEmptyState = true)
            .WithScope(_scope);

        // Has no StartWith, so only later changes arrive, and false values are ignored.
        _restoreTabViewModel.ObservableForPropertyValue(x => x.ShowFolderPicker)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(showFolderPicker => 
            {
                if (!showFolderPicker) return;
                ShowFolderPicker();
                _chooseRestoreTypeView.Hidden = true;
            })
            .WithScope(_scope);
    }

    private void ShowAlbumPicker()
    {
        App.AddHealthMetric(HealthMetrics.WindowOpened.AlbumPicker);
        App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, _eventTag, null);
        _cloudPickerScope = new CompositeDisposable();
        // ??= keeps an existing download view model for the album picker instead of resolving a
        // new one.
        _restorePickerViewModel ??= Locator.Current.GetService<CloudDriveDownloadViewModel>();
        // Reuses an existing album picker controller; CloseAlbumPicker sets the field to null, so
        // after a close a new one is built.
        _albumPickerViewController = _albumPickerViewController ?? new AlbumPickerViewController(_restorePickerViewModel.AlbumPickerViewModel)
        {
            PickerTitle = Strings.clouddrive_desktop_restore_selectalbum,
            PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_downloadbutton
        };

        _albumPickerViewController.PrimaryButtonClicked
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                var downloadLocation = _restoreTabViewModel.GetDownloadLocation();
                // A null or empty download location returns early, and a failed StartAlbumDownload
                // also leaves the picker open for another try.
                if(string.IsNullOrEmpty(downloadLocation)) return;
                if (_restoreTabViewModel.StartAlbumDownload(_restorePickerViewModel, downloadLocation))
                {
                    CloseAlbumPicker();
                }
                
            })
            .WithScope(_cloudPickerScope);

        _albumPickerViewController.CancelClicked
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => CloseAlbumPicker())
            .WithScope(_cloudPickerScope);

        // The constraints are computed before the view is added but applied only after AddSubview.
        _cloudPickerConstraints = _albumPickerViewController.View.FillingView(View);
        View.AddSubview(_albumPickerViewController.View);
        View.AddConstraints(_cloudPickerConstraints);
    }

    private void ShowFolderPicker()
    {
        _cloudPickerScope = new CompositeDisposable();
        _restorePickerViewModel = Locator.Current.GetService<CloudDriveDownloadViewModel>();
        _folderPickerViewController = _folderPickerViewController ?? new FolderPickerViewController(_restorePickerViewModel.CloudDrivePickerViewModel)
        {
            PickerTitle = Strings.clouddrive_desktop_statuswindow_emptystate_download_folderdownloadheader,
            PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_downloadbutton,
            CanCreateNewFolders = false,
            AllowFilterNonMedia = true
        };

        _folderPickerViewController.PrimaryButtonClicked
            .Subscribe(_ => 
            {
                // The metric is recorded on every click, even when no download location is then
                // obtained.
                App.AddBusinessMetric(BusinessMetrics.ClickDownload, 1L, EventTag.NonMediaCheckbox.ToString(), PageName.Downloads.ToString());
                var downloadLocation = _restoreTabViewModel.GetDownloadLocation();
                // As with albums, an empty location or a false result from StartFolderDownload
                // keeps the picker open.
                if(string.IsNullOrEmpty(downloadLocation)) return;
                if (_restoreTabViewModel.StartFolderDownload(_restorePickerViewModel, downloadLocation))
                {
                    CloseFolderPicker();
                }
            })
            .WithScope(_cloudPickerScope);

        _folderPickerViewController.CancelClicked
            .Subscribe(_ => CloseFolderPicker())
            .WithScope(_cloudPickerScope);

        _cloudPickerConstraints = _folderPickerViewController.View.FillingView(View);
        if (_driveWindowViewModel.EnableCXUploadSimplification)
        {
            _folderPickerViewController.View.SetBackgroundColor(NSColor.Clear);
        }
        View.AddSubview(_folderPickerViewController.View);
        View.AddConstraints(_cloudPickerConstraints);
    }

    private void CloseAlbumPicker()
    {
        // The picker's subscriptions are disposed first, so its buttons stop triggering handlers
        // before its view is removed and disposed.
        _cloudPickerScope?.Dispose();
        _cloudPickerScope = null;
        _albumPickerViewController?.View.RemoveFromSuperview();
        _albumPickerViewController?.Dispose();
        _albumPickerViewController = null;
        _cloudPickerConstraints = null;
        // After ForceEmptyState is cleared, the choose view is shown again only when TabState is
        // EmptyState.
        _restoreTabViewModel.ForceEmptyState = false;
        _chooseRestoreTypeView.Hidden = _restoreTabViewModel.TabState != DriveWindowTabState.EmptyState;
    }

    private void CloseFolderPicker()
    {
        _cloudPickerScope?.Dispose();
        _cloudPickerScope = null;
        _folderPickerViewController?.View.RemoveFromSuperview();
        _folderPickerViewController?.Dispose();
        _folderPickerViewController = null;
        _cloudPickerConstraints = null;
        _restoreTabViewModel.ForceEmptyState = false;
        _chooseRestoreTypeView.Hidden = _restoreTabViewModel.TabState != DriveWindowTabState.EmptyState;
    }

    protected override void Dispose(bool disposing)
    {
        // Child controllers and views are disposed only on explicit disposal; the fields are set
        // to null in either case.
        if (disposing)
        {
            _restoreTabMainViewController?.Dispose();
            _chooseRestoreTypeViewController?.Dispose();
            _folderPickerViewController?.View.RemoveFromSuperview();
            _folderPickerViewController?.Dispose();
            _albumPickerViewController?.View.RemoveFromSuperview();
            _albumPickerViewController?.Dispose();
            _chooseRestoreTypeView?.Dispose();
            _mainView?.Dispose();
            _scope?.Dispose();
        }
        
        _restoreTabMainViewController = null;
        _chooseRestoreTypeViewController = null;
        _folderPickerViewController = null;
        _albumPickerViewController = null;
        _chooseRestoreTypeView = null;
        _mainView = null;
        _scope = null;

        base.Dispose(disposing);
    }
}
