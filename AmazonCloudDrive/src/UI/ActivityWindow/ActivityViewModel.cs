/*
 * Keeps two sorted lists of active uploads for an activity window to bind to: one for waiting or
 * retrying items and one for processing or completing items, each with a count and a remaining
 * byte total. The constructor starts a background load that clears everything and refills it from
 * the manual upload database. It then subscribes to three event streams: upload status events move
 * an item between the lists or drop it, deleted-record events remove the given ids, and requery
 * suggestions start a fresh load. The lists, the id map and the totals are changed while holding
 * one lock, which is also handed to binding operations so the UI can read the collections while
 * background threads change them. Disposing clears and disposes the items and ends the
 * subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.ActivityWindow;
using Amazon.CloudDrive.UI.Commands;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.UI.ActivityWindow;

public class ActivityViewModel : ReactiveLiteObject
{
    private readonly IManualUploadDatabase _db;
    /// <summary>
    /// Guards both collections, the id map and the running totals; the binding layer takes the same
    /// lock when it reads the collections.
    /// </summary>
    private readonly object _itemsLock;
    /// <summary>
    /// Holds the one tracked instance per id. TryAddItem and TryRemoveItem use it to find an item's
    /// current copy, so a repeated or moved item is counted only once.
    /// </summary>
    private readonly IDictionary<long, TransferItem> _itemsMap;
    /// <summary>
    /// Orders by status first and then by ascending SortDate in UTC ticks, so within one status the
    /// earliest item comes first; two items with equal status and equal ticks compare as 0.
    /// </summary>
    private static readonly ExpressionComparer<TransferItem> ItemsComparer = new((x, y) => {
        var result = x.Status.CompareTo(y.Status);
        if (result != 0)
        {
            return result;
        }
        return x.SortDate.UtcTicks.CompareTo(y.SortDate.UtcTicks);
    });
    private bool _isBackingUp;
    private bool _isLoading;
    private long _waitingItemsRemainingSizeInBytes;
    private long _processingItemsRemainingSizeInBytes;
    private int _waitingItemsRemainingCount;
    private int _processingItemsRemainingCount;
    private ActivityDisplayMode _activityDisplayMode;
    /// <summary>
    /// Owns the event subscriptions made in WireEvents; it is null before wiring and after
    /// disposal.
    /// </summary>
    private CompositeDisposable? _scope;

    public ActivityViewModel(
        IManualUploadDatabase db,
        IBindingOperations bindingOperations,
        IObservable<ITransferEvent> transferEvents,
        IObservable<ICloudDriveEvent> cloudDriveEvents,
        ISchedulers schedulers)
    {
        // Every dependency is required, and a null argument throws before any state is built.
        _ = db ?? throw new ArgumentNullException(nameof(db));
        _ = bindingOperations ?? throw new ArgumentNullException(nameof(bindingOperations));
        _ = transferEvents ?? throw new ArgumentNullException(nameof(transferEvents));
        _ = cloudDriveEvents ?? throw new ArgumentNullException(nameof(cloudDriveEvents));
        _ = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _itemsLock = new object();
        _db = db;
        // The command parameter must be an ActivityDisplayMode value, because it is cast directly;
        // each change is also recorded as a business metric tagged with the mode's name. The
        // command can always execute.
        ChangeActivityDisplayModeCommand = new DelegateCommand(newMode =>
        {
            ActivityDisplayMode = (ActivityDisplayMode)newMode;
            App.AddBusinessMetric(BusinessMetrics.ActivityDisplayMode, 1L, newMode.ToString());
        }, _ => true);
        ActivityDisplayMode = ActivityDisplayMode.Processing;

        // Init collections, enabled collection synchronization and requery db.
        WaitingItems = new SortedObservableCollection<TransferItem>(ItemsComparer);
        ProcessingItems = new SortedObservableCollection<TransferItem>(ItemsComparer);
        WaitingItemsRemainingCount = 0;
        WaitingItemsRemainingSizeInBytes = 0;
        ProcessingItemsRemainingCount = 0;
        ProcessingItemsRemainingSizeInBytes = 0;
        // Synchronization is enabled on the main thread so the UI can bind to collections that are
        // later filled from task-pool threads under _itemsLock.
        InvokeOnMainThread(() =>
        {
            bindingOperations.EnableCollectionSynchronization(ProcessingItems, _itemsLock);
            bindingOperations.EnableCollectionSynchronization(WaitingItems, _itemsLock);
        });
        // Must exist before LoadItemsAsync starts, because the load and the event handlers read
        // and write this map.
        _itemsMap = new Dictionary<long, TransferItem>();
        LoadItemsAsync().InBackground();

        // React to manual uploads events and Cloud Drive events that require db requery.
        WireEvents(transferEvents, cloudDriveEvents, schedulers);
    }

    /// <summary>
    /// Recomputed after every change as true when either list still has items.
    /// </summary>
    public bool IsBackingUp
    {
        get => _isBackingUp;
        private set => RaiseAndSetIfChanged(ref _isBackingUp, value);
    }

    [ExcludeFromCodeCoverage]
    public bool IsLoading
    {
        get => _isLoading;
        private set => RaiseAndSetIfChanged(ref _isLoading, value);
    }

    public int WaitingItemsRemainingCount
    {
        get => _waitingItemsRemainingCount;
        private set => RaiseAndSetIfChanged(ref _waitingItemsRemainingCount, value);
    }

    public int ProcessingItemsRemainingCount
    {
        get => _processingItemsRemainingCount;
        private set => RaiseAndSetIfChanged(ref _processingItemsRemainingCount, value);
    }
    public long WaitingItemsRemainingSizeInBytes
    {
        get => _waitingItemsRemainingSizeInBytes;
        private set => RaiseAndSetIfChanged(ref _waitingItemsRemainingSizeInBytes, value);
    }
    public long ProcessingItemsRemainingSizeInBytes
    {
        get => _processingItemsRemainingSizeInBytes;
        private set => RaiseAndSetIfChanged(ref _processingItemsRemainingSizeInBytes, value);
    }

    public ActivityDisplayMode ActivityDisplayMode
    {
        get => _activityDisplayMode;
        private set => RaiseAndSetIfChanged(ref _activityDisplayMode, value);
    }
    
    public SortedObservableCollection<TransferItem> WaitingItems { get; }

    public SortedObservableCollection<TransferItem> ProcessingItems { get; }

    public ICommand ChangeActivityDisplayModeCommand { get; }

    private void WireEvents(IObservable<ITransferEvent> transferEvents, IObservable<ICloudDriveEvent> cloudDriveEvents, ISchedulers schedulers)
    {
        // Each subscription hands its events to the task-pool scheduler, so handlers run off the
        // UI thread and rely on _itemsLock rather than on thread affinity.
        _scope = new CompositeDisposable();
        transferEvents
            .OfType<UploadStatusEvent>()
            .ObserveOn(schedulers.TaskpoolScheduler)
            .Subscribe(ApplyUpdate!)
            .WithScope(_scope);
        
        cloudDriveEvents
            .OfType<DeletedUploadRecordsEvent>()
            .ObserveOn(schedulers.TaskpoolScheduler)
            .Subscribe(e =>
            {
                // An id can sit in either list, so both are tried; TryRemoveItem returns false for
                // the list that does not hold it, and unknown ids change nothing.
                lock (_itemsLock)
                {
                    foreach (var id in e.Ids)
                    {
                        if (TryRemoveItem(id, WaitingItems, out var bytesChanged))
                        {
                            WaitingItemsRemainingSizeInBytes -= bytesChanged;
                            WaitingItemsRemainingCount = WaitingItemsRemainingCount - 1;
                        }

                        if (TryRemoveItem(id, ProcessingItems, out bytesChanged))
                        {
                            ProcessingItemsRemainingSizeInBytes -= bytesChanged;
                            ProcessingItemsRemainingCount = ProcessingItemsRemainingCount - 1;
                        }
                    }

                    IsBackingUp = WaitingItemsRemainingCount > 0 || ProcessingItemsRemainingCount > 0;
                }
            })
            .WithScope(_scope);

        // Starting a new load while one is running is a no-op, because of the _isLoading guard in
        // LoadItemsAsync.
        cloudDriveEvents
            .OfType<TransferDatabaseRequerySuggestedEvent>()
            .ObserveOn(schedulers.TaskpoolScheduler)
            .Subscribe(_ => LoadItemsAsync().InBackground())
            .WithScope(_scope);
    }

    /// <summary>
    /// Moves the item for one status record into the matching list and adjusts both lists' counts
    /// and byte totals. For example, if item 7 with 100 bytes is in Processing and a Retrying event
    /// arrives, it is removed from Processing (100 bytes and 1 item fewer). TryAddItem then no
    /// longer finds 7 in the map, so it adds the item to Waiting with +100 bytes and +1 item.
    /// </summary>
    private void ApplyUpdate(ITransferRecord e)
    {
        var item = new UploadItem(e);
        switch (e.Status)
        {
            case TransferStatus.Waiting:
            case TransferStatus.Retrying:
                lock (_itemsLock)
                {
                    // The removal must come before the add: TryRemoveItem deletes the map entry,
                    // and otherwise TryAddItem would see the old entry and compare against it.
                    if (TryRemoveItem(item.Id, ProcessingItems, out var processingSizeBytes))
                    {
                        ProcessingItemsRemainingSizeInBytes -= processingSizeBytes;
                        ProcessingItemsRemainingCount = ProcessingItemsRemainingCount - 1;
                    }

                    if (TryAddItem(item, WaitingItems, out var waitingSizeBytes))
                    {
                        WaitingItemsRemainingSizeInBytes += waitingSizeBytes;
                        WaitingItemsRemainingCount = WaitingItemsRemainingCount + 1;
                    }
                }

                break;
            case TransferStatus.Processing:
            case TransferStatus.Completing:
                lock (_itemsLock)
                {
                    if (TryRemoveItem(item.Id, WaitingItems, out var waitingSizeBytes))
                    {
                        WaitingItemsRemainingSizeInBytes -= waitingSizeBytes;
                        WaitingItemsRemainingCount = WaitingItemsRemainingCount - 1;
                    }

                    if (TryAddItem(item, ProcessingItems, out var processingSizeBytes))
                    {
                        ProcessingItemsRemainingSizeInBytes += processingSizeBytes;
                        ProcessingItemsRemainingCount = ProcessingItemsRemainingCount + 1;
                    }
                }

                break;
            // Terminal statuses only remove the item; the record never enters either list again
            // unless a later event brings it back.
            case TransferStatus.Completed:
            case TransferStatus.Canceled:
            case TransferStatus.Errored:
            case TransferStatus.Ignored:
            case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                lock (_itemsLock)
                {
                    if (TryRemoveItem(item.Id, WaitingItems, out var waitingSizeBytes))
                    {
                        WaitingItemsRemainingSizeInBytes -= waitingSizeBytes;
                        WaitingItemsRemainingCount = WaitingItemsRemainingCount - 1;
                    }

                    if (TryRemoveItem(item.Id, ProcessingItems, out var processingSizeBytes))
                    {
                        ProcessingItemsRemainingSizeInBytes -= processingSizeBytes;
                        ProcessingItemsRemainingCount = ProcessingItemsRemainingCount - 1;
                    }
                }

                break;
            default:
                // Any status not listed above throws, so the totals are never changed for it.
                throw new ArgumentOutOfRangeException($"Unknown status {e.Status}");
        }

        IsBackingUp = WaitingItemsRemainingCount > 0 || ProcessingItemsRemainingCount > 0;
    }

    /// <summary>
    /// Skips only when the id is already tracked with the same status, so a repeated event does not
    /// count the item twice. Otherwise the item is added and replaces the map entry, and its size
    /// is reported through sizeChanged. A copy tracked in this same list under another status (for
    /// example Processing to Completing) is removed first and false is returned, as the item is
    /// already counted. sizeChanged is 0 when false is returned.
    /// </summary>
    private bool TryAddItem(TransferItem item, SortedObservableCollection<TransferItem> toCollection, out long sizeChanged)
    {
        sizeChanged = 0;
        if (_itemsMap.ContainsKey(item.Id) && _itemsMap[item.Id].Status == item.Status)
        {
            return false;
        }

        // Here "replaced" means the old copy was in this same list. It is removed and disposed,
        // the new copy takes its place, and the counts stay as they were.
        var replaced = TryRemoveItem(item.Id, toCollection, out _);
        sizeChanged = replaced ? 0 : item.SizeBytes;
        toCollection.Add(item);
        _itemsMap[item.Id] = item;
        return !replaced;
    }

    /// <summary>
    /// Returns true only when the id is tracked and its tracked instance is in fromCollection. On
    /// success, the item's size is reported, the map entry is dropped and the instance is disposed.
    /// An id tracked in the other list returns false with size 0 and stays in the map.
    /// </summary>
    private bool TryRemoveItem(long id, SortedObservableCollection<TransferItem> fromCollection, out long sizeChanged)
    {
        sizeChanged = 0;
        if (!_itemsMap.TryGetValue(id, out var item))
        {
            return false;
        }

        // Looks up the exact instance stored in the map, so a different copy with the same id will
        // not be matched here.
        var idx = fromCollection.IndexOf(item);
        if (idx == -1)
        {
            return false;
        }

        sizeChanged = item.SizeBytes;
        fromCollection.RemoveAt(idx);
        _itemsMap.Remove(item.Id);
        item.Dispose();
        return true;
    }

    [ExcludeFromCodeCoverage]
    private async Task LoadItemsAsync()
    {
        // Skips a load while another is running. The flag is set before the work is handed to the
        // task pool and reset in the finally block, even when the load fails.
        if (_isLoading)
        {
            return;
        }

        try
        {
            IsLoading = true;
            // Runs the database read on the task pool so the caller, which may be the constructor
            // or an event handler, is not blocked.
            await Task.Run(LoadItems).ConfigureAwait(false);
        }
        catch (ObjectDisposedException)
        {
            /* ignore */
        }
        finally
        {
            IsLoading = false;
        }
    }

    [ExcludeFromCodeCoverage]
    private void LoadItems()
    {
        // The old state is cleared before the database read, so the lists stay empty while the
        // query runs.
        ClearItems();
        IReadOnlyCollection<ITransferRecord> dbItems;
        // The database is read while holding its write-connection lock, and the result is copied
        // out before the item lock is taken.
        using (((BaseDatabase)_db).GetWriteConnectionLock("ActivityViewModel is loading active upload records from the database"))
        {
            // Only records that are still active are requested; finished, canceled, errored or
            // ignored records are never loaded.
            dbItems = _db.GetAll(transferStatus: TransferStatus.Processing |
                                               TransferStatus.Waiting | TransferStatus.Retrying |
                                               TransferStatus.Completing);
        }

        var sizeBytesWaiting = 0L;
        var sizeBytesProcessing = 0L;
        lock (_itemsLock)
        {
            // Totals are summed into locals and the lists are filled with one AddRange each,
            // rather than item by item. With an empty result, the sizes stay at the zeros set by
            // ClearItems.
            if (dbItems.Any())
            {
                var waitingItems = new List<TransferItem>();
                var processingItems = new List<TransferItem>();
                foreach (var item in dbItems)
                {
                    var itemVm = new UploadItem(item);
                    switch (item.Status)
                    {
                        case TransferStatus.Waiting:
                        case TransferStatus.Retrying:
                            sizeBytesWaiting += itemVm.SizeBytes;
                            waitingItems.Add(itemVm);
                            break; 
                        case TransferStatus.Processing:
                        case TransferStatus.Completing:
                            sizeBytesProcessing += itemVm.SizeBytes;
                            processingItems.Add(itemVm);
                            break;
                    }

                    _itemsMap[itemVm.Id] = itemVm;
                }

                WaitingItems.AddRange(waitingItems);
                WaitingItemsRemainingSizeInBytes = sizeBytesWaiting;
                ProcessingItems.AddRange(processingItems);
                ProcessingItemsRemainingSizeInBytes = sizeBytesProcessing;
            }

            // Counts are taken from the collections themselves after the fill.
            WaitingItemsRemainingCount = WaitingItems.Count;
            ProcessingItemsRemainingCount = ProcessingItems.Count;
            IsBackingUp = WaitingItemsRemainingCount > 0 || ProcessingItemsRemainingCount > 0;
        }
    }

    /// <summary>
    /// Disposes each item before clearing, because the lists own their items; the map is emptied
    /// too, so later events treat every id as new.
    /// </summary>
    private void ClearItems()
    {
        lock (_itemsLock)
        {
            foreach (var item in WaitingItems)
            {
                item.Dispose();
            }

            WaitingItems.Clear();
            WaitingItemsRemainingCount = 0;
            WaitingItemsRemainingSizeInBytes = 0;

            foreach (var item in ProcessingItems)
            {
                item.Dispose();
            }

            ProcessingItems.Clear();
            ProcessingItemsRemainingCount = 0;
            ProcessingItemsRemainingSizeInBytes = 0;

            _itemsMap.Clear();
        }
    }

    /// <summary>
    /// The items are cleared and disposed before the subscriptions end.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ClearItems();
            _scope?.Dispose();
        }

        _scope = null;
        base.Dispose(disposing);
    }
}
