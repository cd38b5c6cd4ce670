/*
 * Shows the view model's scheduled backup items in a header-less, single-column NSTableView of
 * ScheduledBackupItemView cells. The constructor first configures the table and installs a data
 * source that holds the current item collection. It also installs a delegate that builds rows and
 * cells from that same data source, and then subscribes to view model changes. When the
 * ScheduledBackupItems property is replaced, or the collection raises CollectionChanged, the data
 * source is repointed on the main thread and the table reloads. Row selection is refused, and a
 * click on a cell runs the view model's select command through a callback that the delegate hands
 * to each cell.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews;
using Amazon.CloudDrive.UI.Helpers;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;

public class BackupItemsTableView : NSTableView
{
    /// <summary>
    /// Rows are reused under this identifier through MakeView in CoreGetRowView.
    /// </summary>
    private const string BackupTableRowIdentifier = "BackupView_ScheduledBackupTable_Row";
    /// <summary>
    /// Doubles as the single column's identifier, so GetViewForItem reuses cells by looking up
    /// tableColumn.Identifier.
    /// </summary>
    private const string BackupTableCellIdentifier = "BackupView_ScheduledBackupTable_Cell";

    /// <summary>
    /// Holds both view model subscriptions as one CompositeDisposable, released in Dispose.
    /// </summary>
    private readonly IDisposable _subscriptions;

    private BackupItemsTableViewDataSource _backupItemsTableViewDataSource;
    private BackupItemsTableViewDelegate  _backupItemsTableViewDelegate;

    public BackupItemsTableView(BackupItemsViewModel backupItemsViewModel)
    {
        if (backupItemsViewModel is null)
            throw new ArgumentNullException(nameof(backupItemsViewModel), @"[NullGuard] backupItemsViewModel is null.");

        // Initialize runs before WireEvents so the data source exists before any subscription
        // callback refreshes it.
        Initialize(backupItemsViewModel);
        _subscriptions = WireEvents(backupItemsViewModel);
    }

    private void Initialize(BackupItemsViewModel backupItemsViewModel)
    {
        AllowsColumnResizing = true;
        AllowsColumnReordering = false;
        // Zero spacing lets the row views sit flush against each other.
        IntercellSpacing = CGSize.Empty;

        Identifier = "BackupView_ScheduledBackupsList_Table";
        // The data source starts with the collection present at construction; later changes arrive
        // through Refresh.
        DataSource = _backupItemsTableViewDataSource = new BackupItemsTableViewDataSource(backupItemsViewModel.ScheduledBackupItems);

        // The delegate reads rows from this same data source instance, so a Refresh on the source
        // is what the delegate sees on the next reload.
        Delegate = _backupItemsTableViewDelegate = new BackupItemsTableViewDelegate(_backupItemsTableViewDataSource, backupItemsViewModel);

        var tableColumn = new NSTableColumn(BackupTableCellIdentifier)
        {
            Width = Frame.Width,
        };
        AddColumn(tableColumn);
        BackgroundColor = UIExtensions.BackgroundColor;

        // On Big Sur or later the plain style is used instead of the system's automatic table
        // style.
        if (Environment.OSVersion >= Constants.BigSur)
        {
            Style = NSTableViewStyle.Plain;
        }
    }

    /// <summary>
    /// Resolved once from the Splat locator and shared by every instance.
    /// </summary>
    private static IEnvironment Environment { get; } = Locator.Current.GetService<IEnvironment>();

    private IDisposable WireEvents(BackupItemsViewModel backupItemsViewModel)
    {
        _subscriptions?.Dispose();

        var disposables = new CompositeDisposable();

        // Fires when the whole ScheduledBackupItems collection is replaced; the new collection is
        // passed to the data source.
        backupItemsViewModel.ObservableForPropertyValue(x => x.ScheduledBackupItems)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((ObservableCollection<ScheduledBackupItem> items) =>
            {
                _backupItemsTableViewDataSource?.Refresh(items);

                // ReloadData re-queries the row count and cells, and SizeLastColumnToFit stretches
                // the only column to the table's current width, since it was created with the
                // frame width at construction.
                ReloadData();
                SizeLastColumnToFit();
            })
            .WithScope(disposables);

        // Covers adds, removes and moves inside the collection, which do not change the property
        // itself.
        Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => backupItemsViewModel.ScheduledBackupItems.CollectionChanged += h,
                h => backupItemsViewModel.ScheduledBackupItems.CollectionChanged -= h)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                _backupItemsTableViewDataSource?.Refresh(backupItemsViewModel.ScheduledBackupItems);

                ReloadData();
                SizeLastColumnToFit();
            })
            .WithScope(disposables);

        return disposables;
    }

    /// <summary>
    /// Mouse events are consumed without calling base, so NSTableView's own click tracking and
    /// selection never run. Clicks are handled by the cells instead.
    /// </summary>
    public override void MouseDown(NSEvent theEvent)
    {
        if (theEvent is null)
            throw new ArgumentNullException(nameof(theEvent), @"[NullGuard] theEvent is null.");
    }

    public override void MouseUp(NSEvent theEvent)
    {
        if (theEvent is null)
            throw new ArgumentNullException(nameof(theEvent), @"[NullGuard] theEvent is null.");
    }

    public override bool ValidateProposedFirstResponder(NSResponder responder, [CanBeNull] NSEvent forEvent)
    {
        if (responder is null)
            throw new ArgumentNullException(nameof(responder), @"[NullGuard] responder is null.");

        // Only a left mouse down gets special handling. Other events, and a null event (whose
        // ?.Type is null), take the default path.
        if (forEvent?.Type != NSEventType.LeftMouseDown)
        {
            return base.ValidateProposedFirstResponder(responder, forEvent);
        }

        // Bubble up the click to the backup parent view
        while (responder is not ItemViews.BackupItemView && responder?.NextResponder is not null)
        {
            responder = responder.NextResponder;
        }

        return base.ValidateProposedFirstResponder(responder, forEvent);
    }

    /// <summary>
    /// Returning null removes the header row.
    /// </summary>
    public override NSTableHeaderView HeaderView => null;

    /// <summary>
    /// Managed objects are disposed only when disposing; the fields are cleared in both paths so
    /// later ?. calls do nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _subscriptions?.Dispose();

            _backupItemsTableViewDataSource?.Dispose();
            _backupItemsTableViewDelegate?.Dispose();
        }

        _backupItemsTableViewDataSource = null;
        _backupItemsTableViewDelegate = null;

        base.Dispose(disposing);
    }

    /// <summary>
    /// Row count is Data.Count, and Refresh swaps the referenced collection rather than copying
    /// items.
    /// </summary>
    private sealed class BackupItemsTableViewDataSource : NSTableViewDataSource
    {
        public ObservableCollection<ScheduledBackupItem> Data { get; private set; }

        public BackupItemsTableViewDataSource(ObservableCollection<ScheduledBackupItem> items)
        {
            Data = items;
        }

        public void Refresh(ObservableCollection<ScheduledBackupItem> newItems)
        {
            Data = newItems;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            if (tableView is null)
                throw new ArgumentNullException(nameof(tableView), @"[NullGuard] tableView is null.");

            return Data.Count;
        }
    }

    /// <summary>
    /// Builds row views and ScheduledBackupItemView cells, sets a uniform row height, and refuses
    /// selection.
    /// </summary>
    private class BackupItemsTableViewDelegate : NSTableViewDelegate
    {
        private readonly NFloat DefaultRowHeight = 75.0f;
        private readonly NFloat _defaultRowHeightUXSimplification = 56.0f;
        private readonly BackupItemsTableViewDataSource _backupItemsSource;
        private readonly BackupItemsViewModel _backupItemsViewModel;
        private readonly DriveWindowViewModel _driveWindowViewModel;

        public BackupItemsTableViewDelegate(BackupItemsTableViewDataSource backupItemsSource, BackupItemsViewModel backupItemsViewModel)
        {
            // The window view model is read on each GetRowHeight call to choose the height.
            _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            _backupItemsSource = backupItemsSource;
            _backupItemsViewModel = backupItemsViewModel;
        }

        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            if (tableView is null)
                throw new ArgumentNullException(nameof(tableView), @"[NullGuard] tableView is null.");

            // A reusable row with this identifier is taken if available; otherwise a new
            // TableRowView is tagged with it so later calls can reuse it.
            if (tableView.MakeView(BackupTableRowIdentifier, this) is not TableRowView rowView)
            {
                rowView = new TableRowView
                {
                    Identifier = BackupTableRowIdentifier
                };
            }

            return rowView is not null
                ? rowView
                : throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSTableRowView Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.BackupItemsTableView/BackupItemsTableViewDelegate::CoreGetRowView(AppKit.NSTableView,System.IntPtr)' is null.");
        }

        [CanBeNull]
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableView is null)
                throw new ArgumentNullException(nameof(tableView), @"[NullGuard] tableView is null.");

            if (tableColumn is null)
                throw new ArgumentNullException(nameof(tableColumn), @"[NullGuard] tableColumn is null.");

            ScheduledBackupItem backupItem;
            try
            {
                // If the row is past the end, for example row 2 with two items,
                // ArgumentOutOfRangeException is caught and null is returned, so no view is drawn;
                // a null entry also yields null.
                backupItem = _backupItemsSource.Data[(int)row];
                if (backupItem is null)
                    return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            
            // Cells are reused by column identifier, or created with it when none is free.
            if (tableView.MakeView(tableColumn.Identifier, this) is not ScheduledBackupItemView cellView)
            {
                cellView = new ScheduledBackupItemView
                {
                    Identifier = tableColumn.Identifier,
                };
            }

            // Binds the item, transfer state and background to the cell. The click callback
            // records a health metric and then executes SelectBackupCommand with this item, if the
            // command is set.
            cellView.SetContext(backupItem, () =>
            {
                App.AddHealthMetric(HealthMetrics.CXSimplification.ClickSelectBackupItem, 1, level: Serilog.Events.LogEventLevel.Information);
                _backupItemsViewModel.SelectBackupCommand?.Execute(backupItem);
            }, _backupItemsViewModel.GlobalBackupTransferState, UIExtensions.BackgroundColor);

            return cellView;
        }

        public override NFloat GetRowHeight(NSTableView tableView, nint row)
        {
            if (tableView is null)
                throw new ArgumentNullException(nameof(tableView), @"[NullGuard] tableView is null.");

            // Every row gets the same height: 56 when the upload simplification flag is on,
            // otherwise 75.
            return _driveWindowViewModel.EnableCXUploadSimplification
                ? _defaultRowHeightUXSimplification
                : DefaultRowHeight;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            if (tableView is null)
                throw new ArgumentNullException(nameof(tableView), @"[NullGuard] tableView is null.");

            // False for every row, so selection never happens; choosing an item goes through the
            // cell's click callback.
            return false;
        }

        public override bool ShouldSelectTableColumn(NSTableView tableView, NSTableColumn tableColumn)
        {
            if (tableView is null)
                throw new ArgumentNullException(nameof(tableView), @"[NullGuard] tableView is null.");

            if (tableColumn is null)
                throw new ArgumentNullException(nameof(tableColumn), @"[NullGuard] tableColumn is null.");

            // Don't allow column selection since we make our own visible column.
            return false;
        }
    }
}
