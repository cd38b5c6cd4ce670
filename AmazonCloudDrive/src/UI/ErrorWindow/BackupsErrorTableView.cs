/*
 * Shows failed backup items as a single, headerless column of cells inside the error window. The
 * base class supplies DisplayItemsTableDataSource, and this class overrides its column and
 * delegate creation hooks. The nested delegate reads items from that shared data source to build
 * the row views and the name cells. Each cell's retry or fix button and its dismiss button run
 * commands on the table's ErrorWindowViewModel. The delegate reaches that view model through a
 * weak reference to the table. When the data source is empty, rows get a label row that shows a
 * localized "no failed items" message for backups.
 */
using System;
using AppKit;
using Foundation;
using System.Reactive.Disposables;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.ErrorWindow
{
    public class BackupsErrorTableView<TDisplayItem> : BaseTransferItemsTableView<TDisplayItem> where TDisplayItem : IDisplayItem
    {
        /// <summary>
        /// Used as the column's identifier and as the reuse identifier of its cells. GetViewForItem
        /// switches on it, so a column with any other identifier throws there.
        /// </summary>
        private const string nameColumnIdentifier = "NameColumn";

        public BackupsErrorTableView([NotNull] ErrorWindowViewModel viewModel)
        {
            // The delegate's button actions dereference ViewModel when clicked, so a null view
            // model is rejected here instead.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        public ErrorWindowViewModel ViewModel { get; }
        /// <summary>
        /// Returning null hides the header row, even though the column still carries a header cell.
        /// </summary>
        public override NSTableHeaderView HeaderView => null;

        protected override void CreateTableColumns()
        {
            var nameColumn = new NSTableColumn
            {
                Identifier = nameColumnIdentifier,
                Width = 275,
                MinWidth = 275,
                HeaderCell = new TableHeaderCell {Title = "name"}
            };
            AddColumn(nameColumn);

            // With only one column, this stretches it to the table's width, so the 275-point width
            // acts as a floor rather than a fixed size.
            SizeLastColumnToFit();
        }

        protected override void CreateTableViewDelegate()
        {
            // The delegate shares the base class's data source, so the items it renders are the
            // ones LoadTable fed to the table.
            Delegate = new BackupsErrorTableViewDelegate<TDisplayItem>(DisplayItemsTableDataSource, this);
        }

        private sealed class BackupsErrorTableViewDelegate<T2DisplayItem> : NSTableViewDelegate where T2DisplayItem : IDisplayItem
        {
            private const string RowViewIdentifier = "RowView";
            private const string EmptyRowViewIdentifier = "EmptyRowView";
            /// <summary>
            /// A weak reference, so the delegate set on the table does not hold a strong reference
            /// back to the table that owns it.
            /// </summary>
            private readonly WeakReference<BackupsErrorTableView<T2DisplayItem>> _tableViewWeakReference;
            private readonly DisplayItemsTableViewDataSource<T2DisplayItem> _dataSource;
            private CompositeDisposable _scope;

            public BackupsErrorTableViewDelegate(DisplayItemsTableViewDataSource<T2DisplayItem> dataSource,
                BackupsErrorTableView<T2DisplayItem> tableView)
            {
                _dataSource = dataSource;
                _tableViewWeakReference = new WeakReference<BackupsErrorTableView<T2DisplayItem>>(tableView);
                _scope = new CompositeDisposable();
            }

            /// <summary>
            /// Which row view is used depends only on whether the data is empty, not on the row
            /// index. Views are reused through MakeView and created only when nothing is available
            /// for reuse.
            /// </summary>
            public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));
                NSTableRowView result;

                if (_dataSource.Data.Count > 0)
                {
                    // This is a direct cast, so any view reused under this identifier must be a
                    // TableRowView.
                    var rowView = (TableRowView) tableView.MakeView(RowViewIdentifier, this) ?? new TableRowView
                    {
                        Identifier = RowViewIdentifier
                    };

                    result = rowView;
                }
                else
                {
                    var emptyRowView = (TextLabelRowView) tableView.MakeView(EmptyRowViewIdentifier, this) ??
                                       new TextLabelRowView
                                       {
                                           Identifier = EmptyRowViewIdentifier,
                                           DrawsDivider = false,
                                       };

                    result = emptyRowView;
                }

                // This is the same condition as the branch above, so result is the
                // TextLabelRowView. Its text is set on every call, so a reused label row also gets
                // the message.
                if (_dataSource.Data.Count == 0)
                {
                    var textLabelRowView = (TextLabelRowView) result;
                    textLabelRowView.StringValue =
                        TransferItemFilter.Failed.EnumToLocalizeEmptyDisplayItemName(ViewModelAssociatedWith.Backup);
                }

                return result ?? throw new InvalidOperationException();
            }
    
            [CanBeNull]
            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));
                if (tableColumn == null) throw new ArgumentNullException(nameof(tableColumn));
                // With an empty Data list, every row fails this check. For example, row 0 is not
                // less than Count 0, so it returns null and the empty-state row shows only its row
                // view label.
                if (row < 0 || _dataSource?.Data == null || row >= _dataSource.Data.Count) return null;
                var item = _dataSource.Data[(int) row];
                var identifierKey = tableColumn.Identifier;
                // The as-cast yields null when nothing is available for reuse, and a new cell is
                // created below.
                var view = tableView.MakeView(identifierKey, this) as TableCell;

                switch (identifierKey)
                {
                    case nameColumnIdentifier:
                        var itemView = (ErrorWindowIconLabelTableCell) view ?? new ErrorWindowIconLabelTableCell
                        {
                            Identifier = nameColumnIdentifier
                        };

                        var tableCell = itemView;
                        if (!string.IsNullOrEmpty(item.FullPath))
                        {
                            CreateTooltip(item, tableCell);
                        }

                        tableCell.TextValue = item.FriendlyName;
                        tableCell.SubTextValue = item.StatusToolTip;
                        tableCell.Icon = item.GetIconForItem();
                        // The table is resolved once while the cell is built. It is then captured
                        // by both button actions and read only when a button is clicked.
                        _tableViewWeakReference.TryGetTarget(out var table);
                        
                        Action retryAction;
                        // An auto-fixable error gets its button caption from FixableErrors, and
                        // its button runs FixErrorCommand. Any other error runs
                        // RetryErroredRecordCommand. Both pass the item's Id.
                        if (AutoFixErrorHelper.IsAutoFixable(item.ErrorCode))
                        {
                            AutoFixErrorHelper.FixableErrors.TryGetValue(item.ErrorCode, out string buttonText);
                            tableCell.CtaButtonText = buttonText;
                            retryAction = () => table.ViewModel.FixErrorCommand.Execute(item.Id);
                        }
                        else
                        {
                            retryAction = () => table.ViewModel.RetryErroredRecordCommand.Execute(item.Id);
                            
                        }
                        
                        Action dismissAction = () => table.ViewModel.DismissRecordCommand.Execute(item.Id);
                        // The actions are replaced on every configure, so a reused cell acts on
                        // the item it currently shows.
                        tableCell.RefreshButtonClickActions(retryAction, dismissAction);
                        return tableCell;
                    default:
                        throw new NotImplementedException("Unrecognized Identifier : " + identifierKey);
                }
            }

            /// <summary>
            /// The name tooltip has up to three lines: the full path, then a size line for anything
            /// that is not a folder, then the last-modified text. The same size string is also
            /// shown beside the name.
            /// </summary>
            private void CreateTooltip(T2DisplayItem item,
                ErrorWindowIconLabelTableCell columnView)
            {
                var fullFilePath = item.FullPath + Environment.NewLine;

                var tooltipSize = string.Empty;
                string sizeValue = string.Empty;
                var lastModifiedTooltip = string.Format(Strings.clouddrive_desktop_statuswindow_lastmodified,
                    item.LastModifiedDate.ToAgoShortString());
                // For folders, sizeValue stays empty, so both the size line and the size shown
                // beside the name are skipped.
                if (item.TargetType != TargetType.Folder)
                {
                    sizeValue = new FileSize(item.SizeBytes).ToString();
                    tooltipSize = string.Format(Strings.clouddrive_desktop_statuswindow_sizetooltipformat, sizeValue) +
                                  Environment.NewLine;
                }

                columnView.TextView.ToolTip = fullFilePath + tooltipSize + lastModifiedTooltip;
                columnView.SubTextView.ToolTip = item.StatusToolTip;
                
                if (!string.IsNullOrEmpty(sizeValue))
                {
                    // Wraps the formatted size in parentheses, for example "(" + sizeValue + ")".
                    columnView.AdditionalTextValue = '(' + sizeValue + ')';
                }
            }

            public override nfloat GetRowHeight(NSTableView tableView, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));
                // Every row, including the empty-state row, is a fixed 75 points tall.
                return 75;
            }

            public override bool ShouldSelectRow(NSTableView tableView, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));
                // Rows can never be selected. Interaction happens only through the buttons in each
                // cell.
                return false;
            }
        }
    }
}
