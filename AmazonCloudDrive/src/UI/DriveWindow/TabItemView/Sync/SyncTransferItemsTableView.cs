/*
 * Shows sync transfer items in a four-column table: name, last-modified date, size and status. It
 * starts out sorted by last-modified date, newest first. The table's private delegate builds or
 * reuses the cell for each column. For items that are still processing, the time cell is
 * subscribed to the item's PropertyChanged so the remaining time keeps updating. A
 * ConditionalWeakTable remembers which item each time cell follows, so that subscription can be
 * removed when the cell is reused. When the table has no data, the delegate fills the row view
 * with an empty-state message based on the view model's selected filter. The view model is held
 * only through a weak reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using AppKit;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Foundation;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Sync
{
    public class SyncTransferItemsTableView : BaseTransferItemsTableView<TransferItem>
    {
        private const string NameColumnIdentifier = "SyncView_Name_Column";
        private const string LastModifiedDateColumnIdentifier = "SyncView_LastModifiedDate_Column";
        private const string SizeColumnIdentifier = "SyncView_Size_Column";
        private const string StatusColumnIdentifier = "SyncView_Status_Column";
        private SyncTransferItemsTableViewDelegate _delegate;
        private SyncStatusTabViewModel _viewModel;

        public SyncTransferItemsTableView(RangeObservableCollection<TransferItem> transferItems, SyncStatusTabViewModel viewModel)
        {
            // Set before LoadTable, which builds the delegate from it.
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            LoadTable(transferItems);
        }

        protected override void InitializeTableView()
        {
            base.InitializeTableView();
            // Sorting is descending by the last-modified column key, so the newest items come
            // first.
            this.SortDescriptors = new NSSortDescriptor[]
            {
                new NSSortDescriptor(LastModifiedDateColumnIdentifier, false)
            };
        }

        protected override void CreateTableViewDelegate()
        {
            // The delegate is kept in a field as well as set on the table. It receives the sync
            // items view model from the _viewModel that the constructor set.
            base.Delegate = (this._delegate = new SyncTransferItemsTableViewDelegate(
                this.DisplayItemsTableDataSource,
                this._viewModel.SyncItemsViewModel));
        }

        protected override void CreateTableColumns()
        {
            NSTableColumn col = new NSTableColumn
            {
                Identifier = SyncTransferItemsTableView.NameColumnIdentifier,
                Width = 400f,
                MinWidth = 400f,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_filenamecolumntitle }
            };
            AddColumn(col);
            NSTableColumn col2 = new NSTableColumn
            {
                Identifier = SyncTransferItemsTableView.LastModifiedDateColumnIdentifier,
                Width = 120f,
                MinWidth = 120f,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_dateuploadedcolumntitle }
            };
            AddColumn(col2);
            NSTableColumn col3 = new NSTableColumn
            {
                Identifier = SyncTransferItemsTableView.SizeColumnIdentifier,
                Width = 90f,
                MinWidth = 90f,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_sizecolumntitle }
            };
            AddColumn(col3);
            NSTableColumn col4 = new NSTableColumn
            {
                Identifier = SyncTransferItemsTableView.StatusColumnIdentifier,
                MinWidth = 160f,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_statuscolumntitle }
            };
            AddColumn(col4);
        }

        /// <summary>
        /// The delegate field is cleared before base disposal, whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this._delegate = null;
            base.Dispose(disposing);
        }

        private class SyncTransferItemsTableViewDelegate :
            BaseTransferItemsTableViewDelegate<TransferItem>
        {
            /// <summary>
            /// Held weakly so that the delegate does not keep the view model alive; if the view
            /// model has been collected, the empty-state text is simply not set.
            /// </summary>
            private WeakReference<SyncItemsViewModel> _weakViewModel;

            /// <summary>
            /// The item each time cell is currently following, so a redraw or reuse can stop it.
            /// </summary>
            private readonly ConditionalWeakTable<TransferItemTimeCell, TransferItem> _timeCellItems =
                new ConditionalWeakTable<TransferItemTimeCell, TransferItem>();

            public SyncTransferItemsTableViewDelegate(
                DisplayItemsTableViewDataSource<TransferItem> dataSource,
                SyncItemsViewModel vm) :
                base(dataSource)
            {
                this._weakViewModel = new WeakReference<SyncItemsViewModel>(vm);
            }

            /// <summary>
            /// Matches the status column's zero-based position in CreateTableColumns, after name,
            /// date and size.
            /// </summary>
            protected override int StatusColumnPosition => 3;

            /// <summary>
            /// Each case reuses the passed-in cell when there is one, or creates a new cell with
            /// the column identifier. The cell is refilled from the item every time, because reused
            /// cells still hold the previous row's values. An identifier that does not match any of
            /// the four columns throws.
            /// </summary>
            protected override NSView GetViewForTransferItem(
                TransferItem item,
                TableCell cellView,
                string identifier)
            {
                switch (identifier)
                {
                    case NameColumnIdentifier:
                        {
                            IconWithLabelTableCell iconWithLabelTableCell = (IconWithLabelTableCell)cellView;
                            if (iconWithLabelTableCell == null)
                            {
                                iconWithLabelTableCell = new IconWithLabelTableCell(23f)
                                {
                                    Identifier = SyncTransferItemsTableView.NameColumnIdentifier
                                };
                            }
                            iconWithLabelTableCell.StringValue = item.FriendlyName;
                            iconWithLabelTableCell.ToolTip = item.FullPath;
                            iconWithLabelTableCell.Icon = UIExtensions.GetIconForItem(item);
                            iconWithLabelTableCell.TextColor = UIExtensions.PrimaryTextColor;
                            return iconWithLabelTableCell;
                        }
                    case LastModifiedDateColumnIdentifier:
                        {
                            TransferItemTimeCell transferItemTimeCell = (TransferItemTimeCell)cellView;
                            if (transferItemTimeCell == null)
                            {
                                transferItemTimeCell = new TransferItemTimeCell()
                                {
                                    Identifier = SyncTransferItemsTableView.LastModifiedDateColumnIdentifier
                                };
                            }
                            // A reused time cell may still be subscribed to the item it showed
                            // before. That subscription is removed first, which also keeps the
                            // later Add on the weak table from failing on a duplicate key.
                            if (this._timeCellItems.TryGetValue(transferItemTimeCell, out TransferItem previousItem))
                            {
                                previousItem.PropertyChanged -= transferItemTimeCell.UpdateRemainingTime;
                                this._timeCellItems.Remove(transferItemTimeCell);
                            }
                            string stringValue = string.Empty;
                            // Completed and errored items show how long ago they were modified.
                            // Processing items show the remaining time and stay subscribed to it.
                            // Any other status leaves the cell empty.
                            if (item.Status == TransferStatus.Completed || item.Status == TransferStatus.Errored)
                            {
                                item.PropertyChanged -= transferItemTimeCell.UpdateRemainingTime;
                                stringValue = item.LastModifiedDate.ToAgoShortString();
                            }
                            else if (item.Status == TransferStatus.Processing)
                            {
                                item.PropertyChanged += transferItemTimeCell.UpdateRemainingTime;
                                this._timeCellItems.Add(transferItemTimeCell, item);
                                // A remaining time of exactly -1 second shows nothing; any other
                                // value is formatted as a short remaining-time string.
                                stringValue = item.RemainingTimeInSeconds.Equals(TimeSpan.FromSeconds(-1)) ? null : item.RemainingTimeInSeconds.ToRemainingShortString();
                            }
                            else
                            {
                                item.PropertyChanged -= transferItemTimeCell.UpdateRemainingTime;
                            }
                            transferItemTimeCell.StringValue = stringValue;
                            return transferItemTimeCell;
                        }
                    case SizeColumnIdentifier:
                        {
                            TextLabelCell textLabelCell = (TextLabelCell)cellView;
                            if (textLabelCell == null)
                            {
                                textLabelCell = new TextLabelCell();
                                textLabelCell.Identifier = SyncTransferItemsTableView.SizeColumnIdentifier;
                            }
                            // Folders show no size; files show their byte count formatted through
                            // FileSize.
                            textLabelCell.StringValue = (item.TargetType == TargetType.Folder) ? null : new FileSize(item.SizeBytes).ToString();
                            textLabelCell.TextColor = UIExtensions.LightFontColor;
                            return textLabelCell;
                        }
                    case StatusColumnIdentifier:
                        {
                            TransferItemStatusTableCell transferItemStatusTableCell = (TransferItemStatusTableCell)cellView;
                            if (transferItemStatusTableCell == null)
                            {
                                transferItemStatusTableCell = new TransferItemStatusTableCell()
                                {
                                    Identifier = SyncTransferItemsTableView.StatusColumnIdentifier
                                };
                            }
                            // The status cell gets the whole item rather than a string, so it can
                            // render the status itself.
                            transferItemStatusTableCell.Item = item;
                            transferItemStatusTableCell.TextColor = UIExtensions.LightFontColor;
                            return transferItemStatusTableCell;
                        }
                    default:
                        throw new NotImplementedException("Unrecognized Identifier : " + identifier);
                }
            }

            /// <summary>
            /// When the data source is empty, the base row view is treated as a TextLabelRowView,
            /// and its text is set to the empty-state name for the selected filter in the sync
            /// context. A null row view throws instead of being returned.
            /// </summary>
            public override NSTableRowView CoreGetRowView(
                NSTableView tableView,
                nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
                }
                var tableRowView = (TableRowView)base.CoreGetRowView(tableView, row);
                if (this._dataSource.Data.Count == 0)
                {
                    SyncItemsViewModel vm;
                    if (this._weakViewModel.TryGetTarget(out vm))
                    {
                        TransferItemFilter selectedFilter = vm.SelectedFilter;
                        ((TextLabelRowView)tableRowView).StringValue = selectedFilter.EnumToLocalizeEmptyDisplayItemName(
                            ViewModelAssociatedWith.Sync);
                    }
                }
                return tableRowView ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSTableRowView Amazon.CloudDrive.UI.DriveWindow.TabItemView.Sync.SyncTransferItemsTableView/SyncTransferItemsTableViewDelegate::CoreGetRowView(AppKit.NSTableView,System.IntPtr)' is null.");
            }
        }
    }
}
