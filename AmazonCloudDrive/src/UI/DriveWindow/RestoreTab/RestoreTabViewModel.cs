/*
 * Drives a downloads tab: it starts folder and album downloads on background tasks and keeps a
 * status message view model in step with the shared download transfer statistics. Initialize must
 * run first. It creates the subscription scope, then WireStats mirrors each stats change into
 * StatusMessageViewModel and recomputes the icon, message and tab state. WireEvents then adds
 * timer and event-driven flags. Every subscription lives in _scope, so Dispose ends all of them
 * together. RefreshState copies the status model's in-progress flag back onto this view model,
 * where the command flags and tab state read it.
 */
#nullable enable
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.UI.AlbumPicker;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.RestoreTab;

[ExcludeFromCodeCoverage]
public class RestoreTabViewModel : TabScreenViewModel
{
    // Services
    private readonly IManualDownloadService _downloadService;
    private readonly IManualDownloadDatabase _manualDownloadDatabase;
    private readonly IObservable<ICloudDriveEvent> _cloudDriveEvents;
    private readonly IObservable<ITransferEvent> _transferEvents;
    private readonly IDialogService _dialogService;
    private readonly IDriveWindowService _driveWindowService;
    private readonly ICustomerSettings _customerSettings;
    private readonly IAppSyncFolder _syncFolder;
    private readonly IEnvironment _environment;

    // State
    private readonly IGlobalDownloadTransferState _downloadTransferState;
    private bool _cancelling;
    private bool _retryErroredEnabled;
    private bool _cancelEnabled;
    private bool _transferInProgress;

    /// <summary>
    /// When true, it hides the real tab state behind EmptyState (see TabState).
    /// </summary>
    private bool _forceEmptyState;
    private bool _showFolderPicker;

    /// <summary>
    /// Assigned in Initialize before any subscription is made, because each WithScope call adds to
    /// it; disposing it ends every subscription of this view model.
    /// </summary>
    private CompositeDisposable _scope = null!;
    private IColdBootStatus _coldBootStatus;

    /// <summary>
    /// Read from the database on each access, so the icon and message always see the current value.
    /// </summary>
    private bool LastBatchCancelled => _manualDownloadDatabase.LastBatchCanceled;
    public bool IsEnumerating => _downloadService.IsEnumerating;

    public RestoreTabViewModel(
        ISchedulers schedulers,
        RestoreItemsViewModel restoreItemsViewModel,
        IManualDownloadService downloadService,
        IManualDownloadDatabase manualDownloadDatabase,
        IObservable<ICloudDriveEvent> cloudDriveEvents,
        IObservable<ITransferEvent> transferEvents,
        IDriveWindowService driveWindowService,
        IDialogService dialogService,
        ICustomerSettings customerSettings,
        IAppSyncFolder syncFolder,
        IEnvironment environment,
        IGlobalDownloadTransferState downloadTransferState,
        IColdBootStatus coldBootStatus)
        : base(schedulers)
    {
        TransferItemsViewModel = restoreItemsViewModel ?? throw new ArgumentNullException(nameof(restoreItemsViewModel));
        _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
        _manualDownloadDatabase = manualDownloadDatabase ?? throw new ArgumentNullException(nameof(manualDownloadDatabase));
        _cloudDriveEvents = cloudDriveEvents ?? throw new ArgumentNullException(nameof(cloudDriveEvents));
        _transferEvents = transferEvents ?? throw new ArgumentNullException(nameof(transferEvents));
        _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        _syncFolder = syncFolder ?? throw new ArgumentNullException(nameof(syncFolder));
        _environment = environment ?? throw new ArgumentNullException(nameof(environment));
        _downloadTransferState = downloadTransferState ?? throw new ArgumentNullException(nameof(downloadTransferState));
        // Must be created before Initialize, because WireStats writes to it from its first
        // subscription.
        StatusMessageViewModel = new TransferMessageViewModel();
        _coldBootStatus = coldBootStatus ?? throw new ArgumentNullException(nameof(coldBootStatus));
        Initialize();
    }

    public RestoreItemsViewModel TransferItemsViewModel { get; }
    public TransferMessageViewModel StatusMessageViewModel { get; }

    public bool Cancelling
    {
        get => _cancelling;
        set => this.RaiseAndSetIfChanged(ref _cancelling, value);
    }

    public bool RetryErroredEnabled
    {
        get => _retryErroredEnabled;
        set => this.RaiseAndSetIfChanged(ref _retryErroredEnabled, value);
    }

    public bool CancelEnabled
    {
        get => _cancelEnabled;
        set => this.RaiseAndSetIfChanged(ref _cancelEnabled, value);
    }

    public bool TransferInProgress
    {
        get => _transferInProgress;
        set => this.RaiseAndSetIfChanged(ref _transferInProgress, value);
    }
    
    public bool ForceEmptyState
    {
        get => _forceEmptyState;
        set
        {
            // TabState's getter depends on this flag, so TabState change notifications are raised
            // around the set to refresh bindings to it.
            RaisePropertyChanging(nameof(TabState));
            this.RaiseAndSetIfChanged(ref _forceEmptyState, value);
            RaisePropertyChanged(nameof(TabState));
        }
    }
    
    public bool ShowFolderPicker
    {
        get => _showFolderPicker;
        set => this.RaiseAndSetIfChanged(ref _showFolderPicker, value);
    }

    public override DriveWindowTabState TabState
    {
        // The forced empty state wins over whatever UpdateTabState last stored in the base.
        get => ForceEmptyState ? DriveWindowTabState.EmptyState : base.TabState;
        set => base.TabState = value;
    }

    /// <summary>
    /// Album downloads are offered only when the OS version is at or above the threshold in
    /// Constants.
    /// </summary>
    public bool AlbumDownloadsEnabled => _environment.OSVersion >= Constants.ElCapitan;

    /// <summary>
    /// Returns the first folder chosen in the modal dialog, or an empty string when the dialog
    /// returns nothing or an empty selection.
    /// </summary>
    public string GetDownloadLocation()
        => _driveWindowService.ShowModalDialog(ds => 
            ds.ShowFolderSelectionDialog(Strings.clouddrive_desktop_statuswindow_selectdownloadlocation, initialPath: null)
        )?.FirstOrDefault() ?? string.Empty;

    /// <summary>
    /// Returns false when the user was warned off downloading into the sync folder. Otherwise it
    /// returns true at once, before the download has run; later failures are only logged.
    /// </summary>
    public bool StartFolderDownload(CloudDriveDownloadViewModel cloudDownloadViewModel, string destinationPath)
    {
        if (cloudDownloadViewModel == null) throw new ArgumentNullException(nameof(cloudDownloadViewModel));
        if (destinationPath == null) throw new ArgumentNullException(nameof(destinationPath));
        
        // Checked before the metric, so a refused destination records no download start.
        if (IsTryingToDownloadIntoSyncPath(destinationPath))
        {            
            return false;
        }
        
        App.AddBusinessMetric(BusinessMetrics.DownloadStart, eventTag: EventTag.NonMediaCheckbox.ToString(), pageName: PageName.Downloads.ToString(), level: LogEventLevel.Information);

        // Captured so we don't access dependency property on background thread
        var nodeId = cloudDownloadViewModel.CloudDrivePickerViewModel.SelectedNodeId;
        var onlyNonMedia = cloudDownloadViewModel.CloudDrivePickerViewModel.OnlyNonMedia;
        // Fire-and-forget: the task is not awaited. The non-media choice selects which service
        // method walks the single selected node.
        Task.Run(()
                =>
            {
                return onlyNonMedia
                    ? _downloadService.DownloadNonMediaNodes(new[] { nodeId }, destinationPath)
                    : _downloadService.DownloadNodes(new[] { nodeId }, destinationPath);
            })
            .ContinueWith(
                t =>
                {
                    // The continuation runs whatever the outcome; Exception is non-null only when
                    // the task faulted.
                    if (t.Exception != null)
                    {
                        App.Logger.Warning(t.Exception, $"Failed to download folders.");
                    }
                });
                
        return true;
    }

    /// <summary>
    /// Same flow as StartFolderDownload, but it downloads every selected album node in one service
    /// call.
    /// </summary>
    public bool StartAlbumDownload(CloudDriveDownloadViewModel cloudDownloadViewModel, string destinationPath)
    {
        if (cloudDownloadViewModel == null) throw new ArgumentNullException(nameof(cloudDownloadViewModel));
        if (destinationPath == null) throw new ArgumentNullException(nameof(destinationPath));

        if (IsTryingToDownloadIntoSyncPath(destinationPath))
        {
            return false;
        }

        App.AddBusinessMetric(BusinessMetrics.AlbumDownloadStart, level: LogEventLevel.Information);

        // Captured so we don't access dependency property on background thread
        var albumNodeIds = cloudDownloadViewModel.AlbumPickerViewModel.SelectedAlbums.Select(amvm => amvm.AlbumMetadata.NodeId).ToArray();

        Task.Run(() => _downloadService.DownloadNodes(albumNodeIds, destinationPath))
            .ContinueWith(
                t =>
                {
                    if (t.Exception != null)
                    {
                        App.Logger.Warning(t.Exception, $"Failed to download albums.");
                    }
                });
        return true;
    }
    
    public override void SetFilter(TransferItemFilter filter)
    {
        if (TransferItemsViewModel != null)
        {
            TransferItemsViewModel.SelectedFilter = filter;
        }
    }

    protected override void HandleSelectedScreen(bool isSelected)
    {
        // Suspends item loading while the tab is hidden; the WireEvents subscription reloads the
        // items as soon as suspension is lifted.
        TransferItemsViewModel.TransferItemsLoadSuspended = !isSelected;
    }

    protected override void UpdateTabState()
    {
        // The main tab shows while a transfer runs or while any item is counted. For example,
        // TotalItemCount 0 with no transfer gives EmptyState.
        TabState = TransferInProgress || StatusMessageViewModel.TotalItemCount != 0
            ? DriveWindowTabState.MainTab
            : DriveWindowTabState.EmptyState;
    }

    protected override void Dispose(bool disposing)
    {
        // Null-conditional calls guard against a partly built instance; both are disposed whatever
        // the value of disposing.
        _scope?.Dispose();
        TransferItemsViewModel?.Dispose();
        base.Dispose(disposing);
    }

    protected override void WireEvents()
    {
        // Each second, CancelEnabled is recomputed on the task pool, so cancelling is offered only
        // while a transfer runs and no cancel is already under way.
        Observable.Interval(TimeSpan.FromSeconds(1), Schedulers.TimeBasedScheduler).ToUnit()
            .ObserveOn(Schedulers.TaskpoolScheduler)
            .Do(_ => 
            {
                CancelEnabled = TransferInProgress && !Cancelling;
            })
            .WithScope(_scope);
        
        // Any errored download enables retry; the retry-errored event below turns it off again,
        // and RefreshState resets it from the errored count.
        _transferEvents.OfType<DownloadStatusEvent>()
            .Where(e => e.Status == TransferStatus.Errored)
            .Subscribe(_ =>
            {
                RetryErroredEnabled = true;
            })
            .WithScope(_scope);
        
        _cloudDriveEvents.OfType<DownloadDatabaseRetryErroredRecordsEvent>()
            .Subscribe(_ =>
            {
                RetryErroredEnabled = false;
            })
            .WithScope(_scope);

        // Only the transition to not suspended triggers a reload; the reload runs off the UI
        // thread.
        TransferItemsViewModel.ObservableForPropertyValue(x => x.TransferItemsLoadSuspended)
            .Where(c => !c)
            .ObserveOn(Schedulers.TaskpoolScheduler)
            .Subscribe(_ =>
            {
                TransferItemsViewModel.LoadRestoreItems();
            })
            .WithScope(_scope);
            
        // Called last, so the base wiring runs after this class's subscriptions exist.
        base.WireEvents();
    }

    /// <summary>
    /// True only when sync mode is on, the destination lies inside the sync folder, and the warning
    /// dialog's result is true. Short-circuiting shows the dialog only when the first two
    /// conditions hold, and .Result waits for the dialog synchronously.
    /// </summary>
    private bool IsTryingToDownloadIntoSyncPath(string destinationPath) =>
        _customerSettings.AppMode.HasFlag(AppMode.Sync) && PathEx.IsPathChildOf(destinationPath, _syncFolder.Path) 
                                                        && _dialogService.ShowWarning(Strings.clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderheader, Strings.clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderbody).Result;
    
    private void Initialize()
    {
        // The scope has to exist before WireStats and WireEvents pass it to WithScope.
        _scope = new CompositeDisposable();
        WireStats();
        RefreshState();
        WireEvents();
    }

    private void WireStats()
    {
        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.InProgressCount)
            .Merge(_downloadTransferState.Stats.ObservableForPropertyValue(x => x.QueuedCount))
            .Subscribe(_ =>
            {
                // Remaining means active plus waiting. For example, 2 in progress and 3 queued
                // give 5.
                var remainingCount = _downloadTransferState.Stats.InProgressCount + _downloadTransferState.Stats.QueuedCount;
                StatusMessageViewModel.RemainingItemCount = remainingCount;
                // The status model also counts as in progress while the service is still
                // enumerating with nothing queued. IsEnumerating is sampled only when these counts
                // change.
                StatusMessageViewModel.TransferInProgress = remainingCount > 0 || IsEnumerating;
            })
            .WithScope(_scope);
        
        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.InProgressBytes)
            .Merge(_downloadTransferState.Stats.ObservableForPropertyValue(x => x.QueuedBytes))
            .Subscribe(_ =>
            {
                StatusMessageViewModel.RemainingBytes = _downloadTransferState.Stats.InProgressBytes + _downloadTransferState.Stats.QueuedBytes;
            })
            .WithScope(_scope);
            
        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CompletedCount)
            .Subscribe(completedCount =>
            {
                StatusMessageViewModel.CompletedItemCount = completedCount;
            })
            .WithScope(_scope);
            
        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CompletedBytes)
            .Subscribe(completedBytes =>
            {
                StatusMessageViewModel.CompletedBytes = completedBytes;
            })
            .WithScope(_scope);
            
        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.FailedCount)
            .Subscribe(failedCount =>
            {
                StatusMessageViewModel.ErroredItemCount = failedCount;
                // Sets the failure text for a positive count and clears it for zero.
                StatusMessageViewModel.ErroredItemsString = FormatStatusErrorMessageString(failedCount);
            })
            .WithScope(_scope);
            
        _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CanceledCount)
            .Subscribe(canceledCount =>
            {
                StatusMessageViewModel.CanceledItemsCount = canceledCount;
            })
            .WithScope(_scope);

        //This is whenever one of the properties used to update the status bar about downloads change,
        //update the status bar
        Observable.Merge(
                this.ObservableForPropertyValue(t => t.TransferInProgress).ToUnit(),
                _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CanceledCount).ToUnit(),
                _downloadTransferState.Stats.ObservableForPropertyValue(s => s.InProgressCount).ToUnit(),
                _downloadTransferState.Stats.ObservableForPropertyValue(s => s.QueuedCount).ToUnit(),
                _downloadTransferState.Stats.ObservableForPropertyValue(s => s.FailedCount).ToUnit(),
                _downloadTransferState.Stats.ObservableForPropertyValue(s => s.TotalCount).ToUnit(),
                _downloadTransferState.Stats.ObservableForPropertyValue(s => s.CompletedCount).ToUnit(),
                _coldBootStatus.ObservableForPropertyValue(s => s.ColdBootState).ToUnit()
            )
            .Subscribe(_ =>
            {
                StatusMessageViewModel.TotalItemCount = _downloadTransferState.Stats.TotalCount;
                StatusMessageViewModel.StatusIcon = GetStatusIcon();
                // The canceled wording is requested only when the database marks the last batch
                // canceled and the stats hold at least one canceled item.
                StatusMessageViewModel.StatusMessageString = FormatStatusMessageString(LastBatchCancelled && _downloadTransferState.Stats.CanceledCount > 0);
                // When the message is the generic waiting text, the tooltip switches to its
                // download-specific variant; otherwise the tooltip repeats the message.
                StatusMessageViewModel.StatusMessageToolTipString = StatusMessageViewModel.StatusMessageString.Equals(Strings.clouddrive_desktop_statuswindow_statuswaiting) ? Strings.clouddrive_desktop_statuswindow_statuswaiting_download_tooltip : StatusMessageViewModel.StatusMessageString;
                // Runs on every stats pass, so the tab state and command flags follow the status
                // model.
                RefreshState();
            })
            .WithScope(_scope);
    }

    private void RefreshState()
    {
        UpdateTabState();
        // This view model's flag follows the status model's flag, which WireStats derives from
        // remaining count and enumeration.
        TransferInProgress = StatusMessageViewModel.TransferInProgress;
        RetryErroredEnabled = StatusMessageViewModel.ErroredItemCount > 0;
        // Cancelling means the workers went from Running to Paused. A null WorkerState makes the
        // first comparison false, so PreviousState is never read through null.
        Cancelling = _downloadTransferState.WorkerState?.State == AggregatedWorkerState.Paused
                     && _downloadTransferState.WorkerState.PreviousState == AggregatedWorkerState.Running;
    }

    private TransferStatusMessageIcon GetStatusIcon()
    {
        // Unknown counts as updating too, so the icon shows transferring until the cold boot state
        // is known.
        var coldBootIsUpdating = _coldBootStatus.ColdBootState == ColdBootState.Unknown || 
                                 _coldBootStatus.ColdBootState == ColdBootState.InProgress;

        // Checked in priority order: transferring, then canceled, then errors, then success. For
        // example, 0 remaining, a finished cold boot, not last-batch canceled and 2 failures give
        // CompletedWithErrors.
        if (TransferInProgress || _downloadTransferState.Stats.QueuedCount + _downloadTransferState.Stats.InProgressCount > 0 || coldBootIsUpdating)
        {
            return TransferStatusMessageIcon.Transferring;
        }
        if (LastBatchCancelled && _downloadTransferState.Stats.CanceledCount > 0)
        {
            return TransferStatusMessageIcon.Canceled;
        }
        return _downloadTransferState.Stats.FailedCount > 0
            ? TransferStatusMessageIcon.CompletedWithErrors
            : TransferStatusMessageIcon.Succeeded;
    }

    private string FormatStatusMessageString(bool lastBatchCancelled)
    {
        // The canceled wording is used only once nothing is transferring; its placeholders are the
        // canceled count and the total count.
        if (!TransferInProgress && lastBatchCancelled)
        {
            return string.Format(Strings.clouddrive_desktop_statuswindow_transferingmessage_canceled,
                _downloadTransferState.Stats.CanceledCount,
                _downloadTransferState.Stats.TotalCount);
        }
        
        var remainingCount = _downloadTransferState.Stats.InProgressCount + _downloadTransferState.Stats.QueuedCount;
        var statusString = GetStatusString(remainingCount);

        // The chosen format takes the completed count, the total count and the remaining bytes. N0
        // adds group separators per culture, so 1234 becomes "1,234" under en-US.
        return string.Format(
            statusString, 
            _downloadTransferState.Stats.CompletedCount.ToString("N0"), 
            _downloadTransferState.Stats.TotalCount.ToString("N0"),
            FileSize.ToString(_downloadTransferState.Stats.InProgressBytes + _downloadTransferState.Stats.QueuedBytes));
    }

    private string GetStatusString(int remainingCount)
    {
        // This starting value is always replaced, since every switch branch assigns status.
        string status = Strings.clouddrive_desktop_statuswindow_calculating;
        var isColdBootUpdating = _coldBootStatus.ColdBootState == ColdBootState.Unknown || 
                                 _coldBootStatus.ColdBootState == ColdBootState.InProgress;

        switch (remainingCount)
        {
            // Later checks override earlier ones. With 0 remaining, a cold boot in progress and a
            // running transfer that is not being cancelled, the result is calculating rather than
            // waiting.
            case 0:
                status = Strings.clouddrive_desktop_statuswindow_transferingmessage_download_completed;
                if (isColdBootUpdating)
                {
                    status = Strings.clouddrive_desktop_statuswindow_statuswaiting;
                }
                if (TransferInProgress && !Cancelling)
                {
                    status = Strings.clouddrive_desktop_statuswindow_calculating;
                }
                break;
            case 1:
                status = Strings.clouddrive_desktop_statuswindow_transferingmessage_download;
                break;
            // Covers two or more remaining items, and any other value that is neither 0 nor 1.
            default:
                status = Strings.clouddrive_desktop_statuswindow_transferingmessage_download_plural;
                break;
        }

        return status;
    }

    /// <summary>
    /// For erroredCount 3, this formats the failed message with "3"; for zero it returns null,
    /// leaving no error text.
    /// </summary>
    private static string? FormatStatusErrorMessageString(int erroredCount) =>
        erroredCount > 0 ? string.Format(Strings.clouddrive_desktop_statuswindow_transferingmessage_failed, erroredCount.ToString("N0")) : null!;
}
