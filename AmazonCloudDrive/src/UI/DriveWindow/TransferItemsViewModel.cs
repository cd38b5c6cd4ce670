/*
 * Keeps TransferItems as one page, at most PageSize entries, of the database records matching
 * SelectedFilter. Changing the filter or page, or clearing suspension, calls UpdateDatabase.
 * UpdateDatabase rereads every matching record through the subclass's GetRecords, recomputes
 * TotalPages, clamps the page and swaps the collection contents. Between reloads ApplyUpdate
 * patches single entries. Every change to the collection happens under _itemsLock, the lock
 * registered for collection synchronization, and each TransferItem is disposed when it leaves the
 * collection or when the view model is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.MultipartUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// Base of the transfer lists of the drive window (restore, errors): one page of the records of
    /// a transfer database that match the selected status filter, kept current by the transfer
    /// events the subclass feeds to <see cref="ApplyUpdate"/>.
    /// </summary>
    public abstract class TransferItemsViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Page n holds records (n-1)*100 through n*100-1 of the filtered result.
        /// </summary>
        public const int PageSize = 100;

        /// <summary>
        /// Guards TransferItems; the binding layer gets the same lock, so a bound view reading from
        /// another thread waits for a swap to finish.
        /// </summary>
        private readonly object _itemsLock = new object();
        /// <summary>
        /// Used as a try-lock with a zero wait. Being a SemaphoreSlim it is not reentrant, so a
        /// nested UpdateDatabase started from a property-change handler during a reload also
        /// returns without loading.
        /// </summary>
        private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1, 1);
        private readonly IBindingOperations _bindingOperations;

        private TransferItemFilter _selectedFilter = TransferItemFilter.All;
        /// <summary>
        /// One-based; UpdateDatabase pulls a value past the last page back to the last page.
        /// </summary>
        private int _selectedPage = 1;
        private int _totalPages;
        private bool _transferItemsLoading;
        private bool _transferItemsLoadSuspended;

        protected TransferItemsViewModel([NotNull] ITransferDatabase db, [NotNull] IObservable<ICloudDriveEvent> events,
            [NotNull] IObservable<IPerformanceEvent> performanceEvents, [NotNull] ISchedulers schedulers,
            [NotNull] IBindingOperations bindingOperations, [NotNull] IEventService eventService,
            [NotNull] IPartCoordinator partCoordinator)
        {
            Database = db ?? throw new ArgumentNullException(nameof(db));
            EventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _bindingOperations = bindingOperations ?? throw new ArgumentNullException(nameof(bindingOperations));

            TransferItems = new RangeObservableCollection<TransferItem>();
            _bindingOperations.EnableCollectionSynchronization(TransferItems, _itemsLock);
        }

        protected ITransferDatabase Database { get; }

        public IEventService EventService { get; }

        public RangeObservableCollection<TransferItem> TransferItems { get; }

        /// <summary>A new filter starts again at the first page.</summary>
        public TransferItemFilter SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                if (_selectedFilter == value)
                {
                    return;
                }

                // The page field is reset directly and its change raised by hand, so the
                // SelectedPage setter's own reload does not run and both changes cost one reload.
                RaiseAndSetIfChanged(ref _selectedFilter, value);
                _selectedPage = 1;
                RaisePropertyChanged(nameof(SelectedPage));
                UpdateDatabase();
            }
        }

        /// <summary>1-based page shown; changing it loads that page.</summary>
        public int SelectedPage
        {
            get => _selectedPage;
            set
            {
                if (_selectedPage == value)
                {
                    return;
                }

                RaiseAndSetIfChanged(ref _selectedPage, value);
                UpdateDatabase();
            }
        }

        public int TotalPages
        {
            get => _totalPages;
            private set => RaiseAndSetIfChanged(ref _totalPages, value);
        }

        public bool TransferItemsLoading
        {
            get => _transferItemsLoading;
            private set => RaiseAndSetIfChanged(ref _transferItemsLoading, value);
        }

        /// <summary>
        /// While set (the tab is hidden) live updates are dropped; clearing it reloads the page.
        /// </summary>
        public bool TransferItemsLoadSuspended
        {
            get => _transferItemsLoadSuspended;
            set
            {
                if (_transferItemsLoadSuspended == value)
                {
                    return;
                }

                RaiseAndSetIfChanged(ref _transferItemsLoadSuspended, value);
                // Only resuming reloads; suspending leaves the current page as it is.
                if (!value)
                {
                    UpdateDatabase();
                }
            }
        }

        public abstract string ViewLinkText { get; }

        public abstract ViewModelAssociatedWith ViewModelAssociatedWith { get; }

        public abstract void ViewItem([CanBeNull] IDisplayItem item);

        public abstract TransferItem GetTransferItem([NotNull] ITransferRecord transferRecord);

        protected abstract IReadOnlyCollection<ITransferRecord> GetRecords(TransferStatus? filter = null);

        /// <summary>
        /// Reads the records of the selected filter and shows the selected page. A reload already
        /// running makes this one return at once.
        /// </summary>
        protected void UpdateDatabase()
        {
            if (!_updateLock.Wait(TimeSpan.Zero))
            {
                return;
            }

            try
            {
                TransferItemsLoading = true;
                // A null result is treated as no records.
                var records = GetRecords(StatusUiToTransferDatabaseMappings.ToTransferStatusFilter(SelectedFilter)) ?? Array.Empty<ITransferRecord>();
                // Ceiling division: 0 records give 0 pages, 100 give 1, 101 give 2, 230 give 3.
                TotalPages = (records.Count + PageSize - 1) / PageSize;
                // The floor of 1 keeps the page at 1 when there are no records; with page 5 and
                // 230 records it becomes 3.
                if (_selectedPage > Math.Max(TotalPages, 1))
                {
                    _selectedPage = Math.Max(TotalPages, 1);
                    RaisePropertyChanged(nameof(SelectedPage));
                }

                // For page 3 of 230 records this skips 200 and takes the last 30, building a new
                // item for each.
                var page = records.Skip((_selectedPage - 1) * PageSize).Take(PageSize).Select(GetTransferItem).ToList();
                // Items are built outside the lock, so bound readers are blocked only for the
                // swap.
                lock (_itemsLock)
                {
                    // The outgoing items are disposed before the collection drops them.
                    foreach (var item in TransferItems)
                    {
                        item.Dispose();
                    }

                    TransferItems.ClearAndAddRange(page);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                // Runs after a swallowed ObjectDisposedException or any other exception too, so
                // the loading flag is cleared and the semaphore released for the next reload.
                TransferItemsLoading = false;
                _updateLock.Release();
            }
        }

        /// <summary>
        /// Folds one changed record into the page: a listed record is replaced, or removed when it
        /// no longer matches the filter; a new matching record is added while the page has room.
        /// </summary>
        protected void ApplyUpdate([NotNull] ITransferEvent transferEvent)
        {
            if (transferEvent == null)
            {
                throw new ArgumentNullException(nameof(transferEvent));
            }

            // Decided outside the lock; only the collection work below needs it.
            var matches = StatusUiToTransferDatabaseMappings.Includes(SelectedFilter, transferEvent.Status);
            lock (_itemsLock)
            {
                // Linear search by Id over a snapshot of at most PageSize items.
                var index = TransferItems.ToList().FindIndex(i => i.Id == transferEvent.Id);
                if (index >= 0)
                {
                    // Kept so it can be disposed after it has left the collection.
                    var old = TransferItems[index];
                    if (matches)
                    {
                        // Replaced in place, so the entry keeps its position; the event itself
                        // serves as the record.
                        TransferItems[index] = GetTransferItem(transferEvent);
                    }
                    else
                    {
                        TransferItems.RemoveAt(index);
                    }

                    old.Dispose();
                }
                else if (matches && TransferItems.Count < PageSize)
                {
                    // A new match is appended only while fewer than 100 are shown; on a full page
                    // it appears on the next reload, and TotalPages is not recomputed here.
                    TransferItems.Add(GetTransferItem(transferEvent));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Synchronization is turned off before the items are disposed; the collection
                // itself is not cleared.
                _bindingOperations.DisableCollectionSynchronization(TransferItems);
                lock (_itemsLock)
                {
                    foreach (var item in TransferItems)
                    {
                        item.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
