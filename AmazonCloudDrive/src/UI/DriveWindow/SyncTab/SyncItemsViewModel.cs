/*
 * Keeps a size-limited list of sync transfer items for the selected filter in step with the sync
 * database. Full reloads run on the task pool when the filter changes, when loading is resumed or
 * when cold boot completes. Between reloads, sync events remove, move or add single items, and
 * progress events attach to items being processed. TransferItems and _transferItemsMapById are one
 * shared state, changed only under _itemsLock and ordered Processing first, then Completing, then
 * the rest. When the Syncing list falls below half its limit, Waiting records are topped up from
 * the database at most once per five seconds.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using NullGuard;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.SyncTab
{
    public class SyncItemsViewModel : ReactiveLiteObject
    {
        private readonly object _itemsLock;
        /// <summary>
        /// Maps each record id to its displayed item so ApplyUpdate can find and replace an entry
        /// without scanning the list; changed only together with TransferItems under _itemsLock.
        /// </summary>
        private readonly Dictionary<long, TransferItem> _transferItemsMapById;
        private readonly IColdBootStatus _coldBootStatus;
        private readonly IFilesSyncDatabase _db;
        private readonly IAppSettings _appSettings;
        private readonly IDisposable _scope;
        /// <summary>
        /// Single-slot gate for full reloads; a reload that finds it taken returns instead of
        /// waiting, so overlapping triggers collapse into the one already running.
        /// </summary>
        private readonly SemaphoreSlim _updateLocked;
        private readonly TimeSpan _databaseRequestInterval;

        private TransferItemFilter _selectedFilter;
        private bool _transferItemsLoading;
        private bool _syncItemsLoadSuspended;
        /// <summary>
        /// Earliest time the next top-up may query; its default value lies before any clock time,
        /// so the first top-up is never throttled.
        /// </summary>
        private DateTimeOffset _nextDatabaseRequest;

        /// <summary>
        /// Starts on the Syncing filter; the list is read again when the filter changes, when
        /// loading resumes and when cold boot completes, and follows sync and progress events
        /// between reads.
        /// </summary>
        public SyncItemsViewModel(IFilesSyncDatabase db, IColdBootStatus coldBootStatus, IAppSettings appSettings,
            IObservable<ITransferEvent> transferEvents, IObservable<IPerformanceEvent> performanceEvents,
            ISchedulers schedulers, IBindingOperations bindingOperations)
        {
            _db = db;
            _coldBootStatus = coldBootStatus;
            _appSettings = appSettings;
            _itemsLock = new object();
            _transferItemsMapById = new Dictionary<long, TransferItem>();
            _updateLocked = new SemaphoreSlim(1, 1);
            _databaseRequestInterval = TimeSpan.FromSeconds(5);
            _selectedFilter = TransferItemFilter.Syncing;
            AvailableFilters = new[] { TransferItemFilter.Syncing, TransferItemFilter.Failed };
            TransferItems = new RangeObservableCollection<TransferItem>();
            // Registers _itemsLock with the binding layer so views reading TransferItems take the
            // same lock that the background updates here hold.
            bindingOperations.EnableCollectionSynchronization(TransferItems, _itemsLock);

            var scope = new CompositeDisposable();
            // The three reload triggers are merged and handled on the task pool, so the database
            // read is kept off the thread that changed the filter or status. Only a change to
            // not-suspended and a change to Complete count.
            this.ObservableForPropertyValue(x => x.SelectedFilter).ToUnit()
                .Merge(this.ObservableForPropertyValue(x => x.SyncItemsLoadSuspended).Where(suspended => !suspended).ToUnit())
                .Merge(coldBootStatus.ObservableForPropertyValue(x => x.ColdBootState).Where(state => state == ColdBootState.Complete).ToUnit())
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => InitializeTransferItemsFromDatabase())
                .WithScope(scope);
            // Sync events are dropped while loading is suspended; the reload that follows
            // un-suspending brings the list back in line. Progress events below are dropped the
            // same way.
            transferEvents.OfType<ISyncEvent>()
                .Where(_ => !SyncItemsLoadSuspended)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(ApplyUpdate)
                .WithScope(scope);
            performanceEvents.OfType<FileTransferProgressEvent>()
                .Where(_ => !SyncItemsLoadSuspended)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(UpdateProgressAndRemainingTime)
                .WithScope(scope);
            _scope = scope;
        }

        protected override void Dispose(bool disposing)
        {
            _scope?.Dispose();
            // Items are disposed under _itemsLock so no insert or removal runs during the loop.
            lock(_itemsLock)
            {
                foreach (var transferItem in TransferItems)
                {
                    transferItem.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public IReadOnlyCollection<TransferItemFilter> AvailableFilters { get; private set; }

        public TransferItemFilter SelectedFilter
        {
            get => _selectedFilter;
            set => RaiseAndSetIfChanged(ref _selectedFilter, value);
        }

        public RangeObservableCollection<TransferItem> TransferItems { get; }

        public bool TransferItemsLoading
        {
            get => _transferItemsLoading;
            private set => RaiseAndSetIfChanged(ref _transferItemsLoading, value);
        }

        public bool SyncItemsLoadSuspended
        {
            get => _syncItemsLoadSuspended;
            set => RaiseAndSetIfChanged(ref _syncItemsLoadSuspended, value);
        }

        private void ClearTransferItems()
        {
            // Empties list and map under one lock so neither holds ids the other lacks.
            lock (_itemsLock)
            {
                TransferItems.Clear();
                _transferItemsMapById.Clear();
            }
        }

        private void ApplyUpdate(ITransferRecord record)
        {
            // Any existing entry for the record is removed first, so a status change moves the
            // item instead of duplicating it; the record is then re-inserted only if it still
            // matches the filter. Records that are not ISyncRecord are ignored.
            if (!(record is ISyncRecord syncRecord))
            {
                return;
            }

            if (TransferItems == null)
            {
                throw new InvalidOperationException("Cannot update while loading.");
            }

            lock (_itemsLock)
            {
                if (_transferItemsMapById.TryGetValue(record.Id, out var transferItem))
                {
                    _transferItemsMapById.Remove(record.Id);
                    TransferItems.Remove(transferItem);

                    // A removal can shrink the Syncing list; below half the limit, e.g. under 50
                    // items with a limit of 100, Waiting records are topped up, subject to the
                    // throttle. This runs with _itemsLock held, and the top-up re-enters that lock
                    // on the same thread.
                    if (SelectedFilter == TransferItemFilter.Syncing &&
                        TransferItems.Count < _appSettings.SyncItemsListSizeLimit / 2)
                    {
                        TryLoadWaitingItemsFromDatabase(DateTimeOffset.Now, ref _nextDatabaseRequest);
                    }
                }
            }

            // Records whose status does not belong to the selected filter stay removed.
            if(!StatusUiToTransferDatabaseMappings.Includes(SelectedFilter, record.Status))
            {
                return;
            }

            if (SelectedFilter == TransferItemFilter.Syncing &&
                syncRecord.TransferType != SyncTransferType.Upload &&
                syncRecord.TransferType != SyncTransferType.Download &&
                syncRecord.TransferType != SyncTransferType.Folder)
            {
                return;
            }

            var item = GetTransferItem(record);

            // Placement keeps the order: Processing goes at the end of the Processing block,
            // Completing at the end of the Completing block, and Waiting is appended only while
            // the list is below its limit; other statuses are not added. Under Failed every
            // matching record is appended.
            if (SelectedFilter == TransferItemFilter.Syncing)
            {
                if (item.Status == TransferStatus.Processing)
                {
                    InsertProcessing(record.Id, item);
                }
                else if (item.Status == TransferStatus.Completing)
                {
                    InsertCompleting(record.Id, item);
                }
                else if (item.Status == TransferStatus.Waiting &&
                         TransferItems.Count < _appSettings.SyncItemsListSizeLimit)
                {
                    InsertOther(record.Id, item);
                }
            }
            else if (SelectedFilter == TransferItemFilter.Failed)
            {
                InsertOther(record.Id, item);
            }
        }

        private void InsertProcessing(long recordId, TransferItem item)
        {
            lock (_itemsLock)
            {
                _transferItemsMapById[recordId] = item;
                TransferItems.Insert(GetIndexOfFirstNonProcessing(), item);
            }
        }

        private void InsertCompleting(long recordId, TransferItem item)
        {
            lock (_itemsLock)
            {
                _transferItemsMapById[recordId] = item;
                TransferItems.Insert(GetIndexOfFirstNonCompleting(), item);
            }
        }

        private void InsertOther(long recordId, TransferItem item)
        {
            lock (_itemsLock)
            {

                _transferItemsMapById[recordId] = item;
                TransferItems.Add(item);
            }
        }


        /// <summary>
        /// Returns the end of the leading Processing block: [P, P, C, W] gives 2, [C, W] or an
        /// empty list gives 0, and an all-Processing list gives its count.
        /// </summary>
        private int GetIndexOfFirstNonProcessing() //must be executed within a lock
        {
            if (TransferItems.Count > 0 &&
                TransferItems[0].Status == TransferStatus.Processing)
            {
                for (var index = 0; index < TransferItems.Count; index++)
                {
                    if (TransferItems[index].Status != TransferStatus.Processing)
                    {
                        return index;
                    }
                }
                return TransferItems.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns the end of the Completing block after the Processing block: [P, C, C, W] gives
        /// 3, [P, W] gives 1. When the list ends in Completing items the block start is returned,
        /// e.g. [P, C, C] gives 1, which still lands inside the Completing block.
        /// </summary>
        private int GetIndexOfFirstNonCompleting() //must be executed within a lock
        {
            var indexOfFirstNonProcessing = GetIndexOfFirstNonProcessing();
            if (TransferItems.Count > indexOfFirstNonProcessing &&
                TransferItems[indexOfFirstNonProcessing].Status == TransferStatus.Completing)
            {
                for (var index = indexOfFirstNonProcessing; index < TransferItems.Count; index++)
                {
                    if (TransferItems[index].Status != TransferStatus.Completing)
                    {
                        return index;
                    }
                }
            }
            return indexOfFirstNonProcessing;
        }

        private void InitializeTransferItemsFromDatabase()
        {
            // Before cold boot completes nothing is loaded; the ColdBootState trigger runs this
            // again once it does.
            if (_coldBootStatus.ColdBootState != ColdBootState.Complete)
            {
                return;
            }

            // With a zero timeout, a reload that finds another one holding the semaphore is
            // dropped rather than queued.
            if (!_updateLocked.Wait(TimeSpan.Zero))
            {
                return;
            }

            try
            {
                TransferItemsLoading = true;

                var filterStatus = StatusUiToTransferDatabaseMappings
                    .ToTransferStatusFilter(SelectedFilter)
                    .ToSyncStatus();

                TargetType? targetType = default;
                SyncTransferType? syncTransferType = default;
                // Every filter except Errored narrows the query to files and folders and to
                // upload, download and folder transfers; for Errored both stay null.
                if (filterStatus != SyncStatus.Errored)
                {
                    targetType = EnumExtensions.CombineFlags(TargetType.File, TargetType.Folder);
                    syncTransferType = EnumExtensions.CombineFlags(SyncTransferType.Upload, SyncTransferType.Download,
                        SyncTransferType.Folder);
                }

                // arrange databaseItems so that processing items will be first, followed by completing items and then all other items
                IReadOnlyCollection<FilesSyncRecord> databaseItems;
                using (((BaseDatabase)_db).GetWriteConnectionLock(GetType().Name + "." +
                                                  nameof(InitializeTransferItemsFromDatabase)))
                {
                    // Reads at most SyncItemsListSizeLimit records sorted by local path while the
                    // database's write-connection lock is held.
                    databaseItems = _db.GetAll(
                        filter: filterStatus,
                        targetType: targetType,
                        transferType: syncTransferType,
                        count: _appSettings.SyncItemsListSizeLimit,
                        orderBy: "local_path asc");
                }

                ClearTransferItems();

                lock (_itemsLock)
                {
                    // OrderBy on a bool sorts false first, so Processing items lead; ThenBy moves
                    // Waiting behind the rest. Both sorts are stable, so path order holds inside
                    // each group: [W a, P b, C c] becomes [P b, C c, W a].
                    var orderedItems = databaseItems.Select(GetTransferItem)
                        .OrderBy(i => i.Status != TransferStatus.Processing) // processing items into the top of the list
                        .ThenBy(i =>  i.Status == TransferStatus.Waiting); // waiting at the bottom

                    foreach (var transferItem in orderedItems)
                    {
                        _transferItemsMapById[transferItem.Id] = transferItem;
                        TransferItems.Add(transferItem);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                // An ObjectDisposedException ends a reload silently; either way the loading flag
                // is cleared and the semaphore released here, so the next trigger can reload.
                TransferItemsLoading = false;
                _updateLocked.Release();
            }
        }

        /// <summary>
        /// Throttled top-up: a call at time t sets the next allowed time to t plus five seconds,
        /// and calls before then return at once. The time moves forward in finally, so a failed
        /// query also waits out the interval.
        /// </summary>
        private void TryLoadWaitingItemsFromDatabase(DateTimeOffset now, ref DateTimeOffset nextRequest)
        {
            if (now <= nextRequest)
            {
                return;
            }

            try
            {
                IReadOnlyCollection<FilesSyncRecord> items;
                var status = TransferStatus.Waiting.ToSyncStatus();
                var targetType = EnumExtensions.CombineFlags(TargetType.File, TargetType.Folder);
                var syncTransferType =
                    EnumExtensions.CombineFlags(SyncTransferType.Upload, SyncTransferType.Download, SyncTransferType.Folder);
                using (((BaseDatabase)_db).GetWriteConnectionLock(GetType().Name + "." +
                                                  nameof(TryLoadWaitingItemsFromDatabase)))
                {
                    items = _db.GetAll(
                        filter: status,
                        targetType: targetType,
                        transferType: syncTransferType,
                        count: _appSettings.SyncItemsListSizeLimit,
                        orderBy: "local_path asc");
                }

                lock (_itemsLock)
                {
                    // Records already listed are skipped, so only new Waiting items are appended.
                    var insertRange = items.Select(GetTransferItem)
                        .Where(i => !_transferItemsMapById.ContainsKey(i.Id));

                    foreach (var transferItem in insertRange)
                    {
                        _transferItemsMapById[transferItem.Id] = transferItem;
                        TransferItems.Add(transferItem);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                nextRequest = now + _databaseRequestInterval;
            }
        }

        private void UpdateProgressAndRemainingTime(FileTransferProgressEvent progressEvent)
        {
            if(TransferItems == null)
            {
                throw new InvalidOperationException("Can not update while loading.");
            }

            if(progressEvent.Subscribed)
            {
                return;
            }

            // zero size means either cancelled (as failed transfers are automatically removed from the list) or no progress
            if(progressEvent.TotalBytes < 1024) //less than one KB and the user won't see progress details anyway
            {
                return;
            }

            // Only matching items with a known non-zero size that are still Processing receive the
            // progress event.
            foreach (var transferItem in GetProcessingTransferItems())
            {
                if(transferItem.FullPath == progressEvent.FilePath && 
                    transferItem.SizeBytes > 0 &&
                    transferItem.Status ==  TransferStatus.Processing)
                {
                    transferItem.SubscribeForProgress(progressEvent);
                }
            }
        }

        /// <summary>
        /// Lazily yields the leading Processing block and stops at the first other status, relying
        /// on the Processing-first order that every insert keeps. _itemsLock stays held through the
        /// whole enumeration, including the caller's loop body.
        /// </summary>
        private IEnumerable<TransferItem> GetProcessingTransferItems()
        {
            lock (_itemsLock)
            {
                foreach (var transferItem in TransferItems)
                {
                    if (transferItem == null)
                    {
                        continue;
                    }

                    if (transferItem.Status != TransferStatus.Processing)
                    {
                        // start and finish event order is guaranteed, no need to iterate further
                        yield break;
                    }

                    yield return transferItem;
                }
            }
        }

        private static TransferItem GetTransferItem([NotNull] ITransferRecord transferRecord)
        {
            return new SyncItem(transferRecord);
        }

        public static ViewModelAssociatedWith ViewModelAssociatedWith => ViewModelAssociatedWith.Sync;
    }
}
