/*
 * Base NSTableView that displays a RangeObservableCollection of display items and reloads when it
 * changes. Construction sets the table options and calls the subclass's CreateTableColumns.
 * LoadTable must then be called to build the data source and the subclass delegate, subscribe to
 * the collection and do the first reload. Change notifications are sampled every 0.35 seconds and
 * handled on the main thread, where the data source is pointed at the collection again and the
 * whole table is reloaded.
 */
using System;
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class BaseTransferItemsTableView<TDisplayItem> : NSTableView where TDisplayItem : IDisplayItem
    {
        CompositeDisposable _scope;
        SerialDisposable _collectionChangedScope;
        protected DisplayItemsTableViewDataSource<TDisplayItem> DisplayItemsTableDataSource;
        protected RangeObservableCollection<TDisplayItem> _displayItems;

        protected abstract void CreateTableColumns();
        protected abstract void CreateTableViewDelegate();

        protected BaseTransferItemsTableView(CGRect baseRect) : base(baseRect)
        {
            Initialize();
        }

        protected BaseTransferItemsTableView() : base()
        {
            Initialize();
        }

        /// <summary>
        /// Order matters: the data source is created before CreateTableViewDelegate, so the
        /// delegate can use DisplayItemsTableDataSource, and before the first reload, which
        /// dereferences it. Calling LoadTable again replaces the earlier subscription.
        /// </summary>
        public virtual void LoadTable(RangeObservableCollection<TDisplayItem> displayItems)
        {
            if (displayItems == null)
            {
                throw new ArgumentNullException(nameof(displayItems));
            }

            _displayItems = displayItems;

            CreateTableViewDataSource();
            CreateTableViewDelegate();

            WireTransferItems();
            UpdateDataSourceAndReloadData(_displayItems);
        }

        protected virtual void InitializeTableView()
        {
            AllowsColumnResizing = true;
            AllowsColumnReordering = false;
            UnregisterDraggedTypes();

            RowHeight = 44f;
        }

        protected virtual void CreateTableViewDataSource()
        {
            DataSource = DisplayItemsTableDataSource = new DisplayItemsTableViewDataSource<TDisplayItem>()
            {
                Data = _displayItems
            };
        }

        /// <summary>
        /// Runs from the base constructors, so overrides of InitializeTableView and
        /// CreateTableColumns execute before any subclass constructor body.
        /// </summary>
        void Initialize()
        {
            InitializeTableView();
            CreateTableColumns();
        }

        /// <summary>
        /// Disposes any earlier subscription first, so repeated LoadTable calls leave a single
        /// subscription on the current collection.
        /// </summary>
        protected void WireTransferItems()
        {
            _collectionChangedScope?.Dispose();
            _collectionChangedScope = null;

            _scope?.Dispose();
            _scope = null;

            _scope = new CompositeDisposable();

            _collectionChangedScope = new SerialDisposable();

            _scope.Add(_collectionChangedScope);

            // Sample passes on only the latest change of each 0.35-second window that had one, so
            // 200 adds within 0.1 seconds cause one reload. The event args are ignored and the
            // whole collection is reloaded.
            _collectionChangedScope.Disposable = Observable.FromEventPattern<NotifyCollectionChangedEventHandler,
                                                   NotifyCollectionChangedEventArgs>(
                                                       h => _displayItems.CollectionChanged += h,
                                                       h => _displayItems.CollectionChanged -= h)
                                                   .Sample(TimeSpan.FromSeconds(.35))
                                                   .ObserveOn(RxApp.MainThreadScheduler)
                                                   .Subscribe(e => UpdateDataSourceAndReloadData(_displayItems))
                                                   .WithScope(_scope);
        }

        protected virtual void UpdateDataSourceAndReloadData(RangeObservableCollection<TDisplayItem> displayItems)
        {
            DisplayItemsTableDataSource.Data = displayItems;
            ReloadData();
        }

        #region Miscellaneous private methods

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
        }

        /// <summary>
        /// Each reload also stretches the last column over the remaining width.
        /// </summary>
        public override void ReloadData()
        {
            base.ReloadData();
            SizeLastColumnToFit();
        }
    #endregion

    #region Disposing

    /// <summary>
    /// Owned objects are disposed only when disposing is true, but the references are cleared
    /// either way.
    /// </summary>
    protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _collectionChangedScope?.Dispose();
                DisplayItemsTableDataSource?.Dispose();
            }

            _scope = null;
            _collectionChangedScope = null;
            DisplayItemsTableDataSource = null;
            base.Dispose(disposing);
        }
    #endregion

    }
}
