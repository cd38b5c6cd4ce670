/*
 * Base delegate for the transfer tables: it chooses row views, asks the subclass for each cell
 * view, refuses selection and restarts the status icon animation on added rows. Every method reads
 * the data source passed to the constructor, and an empty collection maps to one placeholder row
 * with no cell views. The drive window view model comes from the service locator.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class BaseTransferItemsTableViewDelegate<TDisplayItem> : NSTableViewDelegate
        where TDisplayItem : IDisplayItem
    {

        protected DriveWindow.DriveWindowViewModel _driveWindowViewModel;
        protected DisplayItemsTableViewDataSource<TDisplayItem> _dataSource;

        /// <summary>
        /// Index of the column that holds the status cell; DidAddRowView looks there for a
        /// TransferItemStatusTableCell.
        /// </summary>
        protected abstract int StatusColumnPosition { get; }
        /// <summary>
        /// cellView is null when the table has no reusable view for the column identifier or when
        /// that view is not a TableCell.
        /// </summary>
        protected abstract NSView GetViewForTransferItem(TDisplayItem item, TableCell cellView, string identifier);

        protected const string RowViewIdentifier = "RowView";
        protected const string EmptyRowViewIdentifier = "EmptyRowView";

        protected BaseTransferItemsTableViewDelegate(DisplayItemsTableViewDataSource<TDisplayItem> dataSource)
        {
            _driveWindowViewModel = Locator.Current.GetService<DriveWindow.DriveWindowViewModel>();
            _dataSource = dataSource;
        }


        /// <summary>
        /// Repeats the locator lookup if the constructor got nothing, and reads as false while no
        /// view model exists.
        /// </summary>
        protected bool EnableCXUploadSimplification
        {
            get
            {
                _driveWindowViewModel = _driveWindowViewModel ?? Locator.Current.GetService<DriveWindow.DriveWindowViewModel>();

                return _driveWindowViewModel?.EnableCXUploadSimplification ?? false;
            }
        }

        /// <summary>
        /// A row past the end, for example row 5 when Data holds 5 items, yields
        /// default(TDisplayItem) instead of an exception.
        /// </summary>
        protected TDisplayItem GetDisplayItem(nint rowNum)
        {
            var displayItem = default(TDisplayItem);
            try
            {
                displayItem = _dataSource.Data[(int)rowNum];
            }
            catch (Exception e) when (e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
            {
            }

            return displayItem;
        }

        /// <summary>
        /// MakeView returns null when no view with the identifier is queued for reuse, so a new
        /// view is built carrying that identifier for later reuse. With no items, the single row
        /// the data source reports is drawn as a TextLabelRowView without a divider.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView));
            }

            if(_dataSource.Data.Count > 0)
            {
                return (TableRowView)tableView.MakeView(RowViewIdentifier, this)
                    ??
                    new TableRowView
                    {
                        Identifier = RowViewIdentifier
                    };
            }

            return (TextLabelRowView)tableView.MakeView(EmptyRowViewIdentifier, this)
                ??
                new TextLabelRowView
                {
                    Identifier = EmptyRowViewIdentifier,
                    DrawsDivider = false,
                };
        }
            

        [CanBeNull]
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView));
            }

            if (tableColumn == null)
            {
                throw new ArgumentNullException(nameof(tableColumn));
            }

            // With empty data the placeholder row gets no cell views, only its row view.
            if(_dataSource.Data.Count == 0)
            {

                return null;
            }

            var displayItem = GetDisplayItem(row);
            if (displayItem == null)
            {
                return null;
            }

            var cellView = tableView.MakeView(tableColumn.Identifier, this) as TableCell;

            return GetViewForTransferItem(displayItem, cellView, tableColumn.Identifier);
        }

        /// <summary>
        /// Selection is refused for every row here and for every column below.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            if(tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView));    
            }

            return false;
        }

        public override bool ShouldSelectTableColumn(NSTableView tableView, NSTableColumn tableColumn)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView));
            }

            if (tableColumn == null)
            {
                throw new ArgumentNullException(nameof(tableColumn));
            }

            return false;
        }


        /// <summary>
        /// Runs for each row view the table adds, including rows recreated during scrolling. Rows
        /// whose status column holds no TransferItemStatusTableCell, such as the empty placeholder,
        /// are skipped.
        /// </summary>
        public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView));
            }

            if (rowView == null)
            {
                throw new ArgumentNullException(nameof(rowView));
            }

            // need to manually animate the icon, because it's not visible after scroll otherwise
            if (rowView.ViewAtColumn(StatusColumnPosition) is TransferItemStatusTableCell itemStatus)
            {
                itemStatus.AnimateIcon();
            }


        }

        /// <summary>
        /// Disposes the data source whatever the disposing flag, then drops the reference.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _dataSource?.Dispose();
            _dataSource = null;
            base.Dispose(disposing);
        }
    }
}
