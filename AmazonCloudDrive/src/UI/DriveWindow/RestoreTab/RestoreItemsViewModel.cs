/*
 * Drives the restore list, which shows records from the manual download database through the
 * shared transfer-list base and wraps each record as a download item. Download status events are
 * applied on the task pool scheduler and dropped while loading is suspended. The page methods keep
 * SelectedPage within 1 and TotalPages, and viewing an item publishes an intent to show its local
 * path.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.RestoreTab;

using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.UI.Intents;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using NullGuard;

[NullGuard(ValidationFlags.AllPublic)]
public class RestoreItemsViewModel : TransferItemsViewModel
{
    private readonly IManualDownloadDatabase _db;
    private readonly IObservable<ITransferEvent> _transferEvents;
    private readonly ISchedulers _schedulers;
    /// <summary>
    /// Owns the download status subscription made in WireEvents.
    /// </summary>
    private readonly CompositeDisposable _scope;

    public RestoreItemsViewModel(IManualDownloadDatabase db, IObservable<ICloudDriveEvent> events, IObservable<ITransferEvent> transferEvents,
        IObservable<IPerformanceEvent> performanceEvents, ISchedulers schedulers, IBindingOperations bindingOperations,
        IEventService eventService, IPartCoordinator partCoordinator)
        : base(db, events, performanceEvents, schedulers, bindingOperations, eventService, partCoordinator)
    {
        _db = db;
        _transferEvents = transferEvents;
        _schedulers = schedulers;
        _scope = new CompositeDisposable();

        // Runs last because the pipeline reads _transferEvents and _schedulers, which would still
        // be null if it ran before the assignments.
        WireEvents();
    }

    private void WireEvents()
    {
        _transferEvents
            .OfType<DownloadStatusEvent>()
            .Where(_ => !TransferItemsLoadSuspended)
            .ObserveOn(_schedulers.TaskpoolScheduler)
            .Subscribe(ApplyUpdate)
            .WithScope(_scope);
    }

    public void LoadRestoreItems() => UpdateDatabase();

    public void SelectFirstPage()
    {
        // Assigns only when the page changes, so the setter is not triggered for a no-op.
        if (SelectedPage != 1)
        {
            SelectedPage = 1;
        }
    }

    public void SelectPreviousPage()
    {
        if (SelectedPage > 1)
        {
            SelectedPage--;
        }
    }

    public void SelectNextPage()
    {
        // Stops at the last page: with TotalPages 3 and SelectedPage 3 nothing changes, and from 2
        // it moves to 3.
        if (SelectedPage < TotalPages)
        {
            SelectedPage++;
        }
    }

    public void SelectLastPage()
    {
        if (SelectedPage != TotalPages)
        {
            SelectedPage = TotalPages;
        }
    }

    public override void ViewItem(IDisplayItem item)
    {
        // A null item or an empty path returns without publishing any intent.
        if (string.IsNullOrEmpty(item?.FullPath))
        {
            return;
        }

        EventService.Publish(new ViewOnFileSystemIntent(item.FullPath));
    }

    public override ViewModelAssociatedWith ViewModelAssociatedWith => ViewModelAssociatedWith.Downloader;

    public override string ViewLinkText => Strings.clouddrive_desktop_statuswindow_scheduletab_revealinfinder;

    public override TransferItem GetTransferItem(ITransferRecord transferRecord) => new DownloadItem(transferRecord);

    protected override IReadOnlyCollection<ITransferRecord> GetRecords(TransferStatus? filter = null) => _db.GetAll(filter, null, null, false);
}
