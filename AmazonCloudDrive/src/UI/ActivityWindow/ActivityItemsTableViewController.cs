/*
 * Shows one collection of transfer items as a three-column table (name, size, status) inside a
 * scroll view that fills the controller's white root view. The constructor checks and stores the
 * collection, then builds the root view, the nested table view, and the scroll view that wraps it.
 * The nested table view passes the items to its base class through LoadTable and supplies its
 * columns and delegate by overriding base-class methods. The delegate builds or reuses one cell
 * per column, choosing by column identifier, so the column identifiers and the delegate's switch
 * cases must stay in step.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityItemsTableViewController : NSViewController
    {
        NSScrollView _tableScrollView;
        ActivityItemsTableView _tableView;

        /// <summary>
        /// Kept as given and handed to the table view, which accepts it as a
        /// RangeObservableCollection; the table reads this same instance rather than a copy made
        /// here.
        /// </summary>
        readonly SortedObservableCollection<TransferItem> _items;

        public ActivityItemsTableViewController(SortedObservableCollection<TransferItem> items)
        {
            // Checks the argument before anything is stored or any view is built from it.
            items.AssertNotNull(nameof(items));

            _items = items;
            Initialize();
        }

        void Initialize()
        {
            // Turning off autoresizing-mask translation lets whatever hosts this view size it with
            // constraints.
            View = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ActivityItemsTableViewController),
            };
            View.SetBackgroundColor(NSColor.White);

            CreateAndAddViews();
        }

        void CreateAndAddViews()
        {
            _tableView = new ActivityItemsTableView(_items);

            // The frame given here is only a starting size; the four constraints below set the
            // real size.
            _tableScrollView = new NSScrollView(View.Frame)
            {
                DocumentView = _tableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                BorderType = NSBorderType.NoBorder,
                Identifier = "_tableScrollView",
            };
            // Clears the scroll view's registered drag types so it does not take part in
            // drag-and-drop.
            _tableScrollView.UnregisterDraggedTypes();

            View.AddSubview(_tableScrollView);
            // All four edges are pinned with multiplier 1 and constant 0, so the scroll view
            // always fills the root view.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0)
            });
        }

        /// <summary>
        /// The three columns are created by CreateTableColumns and their cells by the nested
        /// delegate, using the shared identifier constants.
        /// </summary>
        class ActivityItemsTableView : BaseTransferItemsTableView<TransferItem>
        {
            /// <summary>
            /// Each constant is used three times: as the column identifier, as the case the
            /// delegate switches on, and as the identifier of the cells it creates for reuse.
            /// </summary>
            const string NameColumnIdentifier = "Name";
            const string SizeColumnIdentifier = "Size";
            const string StatusColumnIdentifier = "Status";

            ActivityItemsTableViewDelegate _delegate;

            /// <summary>
            /// The initial width of 550 equals the sum of the column minimum widths (270 + 80 +
            /// 200), so all three columns fit at their minimum widths.
            /// </summary>
            public ActivityItemsTableView(RangeObservableCollection<TransferItem> items)
                : base(new CGRect(0, 0, 550, 220))
            {
                LoadTable(items);
            }

            protected override void CreateTableColumns()
            {
                var nameColumn = new NSTableColumn()
                {
                    Identifier = NameColumnIdentifier,
                    Width = 270,
                    MinWidth = 270,
                    HeaderCell = new TableHeaderCell
                    {
                        Title = Strings.clouddrive_desktop_statuswindow_filenamecolumntitle,
                    },
                };
                AddColumn(nameColumn);

                var sizeColumn = new NSTableColumn()
                {
                    Identifier = SizeColumnIdentifier,
                    Width = 80,
                    MinWidth = 80,
                    HeaderCell = new TableHeaderCell
                    {
                        Title = Strings.clouddrive_desktop_statuswindow_sizecolumntitle,
                    },
                };
                AddColumn(sizeColumn);

                var statusColumn = new NSTableColumn()
                {
                    Identifier = StatusColumnIdentifier,
                    Width = 200,
                    MinWidth = 200,
                    HeaderCell = new TableHeaderCell
                    {
                        Title = Strings.clouddrive_desktop_statuswindow_statuscolumntitle,
                    },
                };
                AddColumn(statusColumn);
            }

            protected override void CreateTableViewDelegate()
            {
                // The delegate is also stored in _delegate so Dispose can release it; it reads
                // rows through the base class's DisplayItemsTableDataSource.
                Delegate = _delegate = new ActivityItemsTableViewDelegate(DisplayItemsTableDataSource);
            }

            protected override void Dispose(bool disposing)
            {
                // Releases the delegate before the base class is disposed, and clears the field so
                // a second Dispose does nothing.
                _delegate?.Dispose();
                _delegate = null;

                base.Dispose(disposing);
            }

            class ActivityItemsTableViewDelegate : BaseTransferItemsTableViewDelegate<TransferItem>
            {
                public ActivityItemsTableViewDelegate(DisplayItemsTableViewDataSource<TransferItem> dataSource)
                    : base(dataSource)
                {
                }

                /// <summary>
                /// Zero-based position of the status column: name is added first (0), size second
                /// (1), status third (2). If the AddColumn order changes, this value must change
                /// with it.
                /// </summary>
                protected override int StatusColumnPosition => 2;

                public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
                {
                    tableView.AssertNotNull(nameof(tableView));

                    // Reuses a row view registered under RowViewIdentifier if there is one;
                    // otherwise it creates a new one with that identifier so later MakeView calls
                    // can return it. The cast assumes any reused view is a TableRowView.
                    var rowView = (TableRowView)tableView.MakeView(RowViewIdentifier, this) ?? new TableRowView { Identifier = RowViewIdentifier };
                    rowView.DrawsDivider = false;

                    return rowView ?? throw new InvalidOperationException("Unexpected null value returned by method NSTableView.MakeView().");
                }

                /// <summary>
                /// cellView is the reused cell for this column, or null; each case casts it to its
                /// own cell type and creates a new one when it is null.
                /// </summary>
                protected override NSView GetViewForTransferItem(TransferItem item, TableCell cellView, string identifier)
                {
                    switch (identifier)
                    {
                        case NameColumnIdentifier:
                            var nameCell = (IconWithLabelTableCell)cellView ?? new IconWithLabelTableCell(20)
                            {
                                Identifier = NameColumnIdentifier
                            };

                            nameCell.StringValue = item.FriendlyName;
                            nameCell.Icon = item.GetIconForItem();
                            nameCell.TextColor = UIExtensions.PrimaryTextColor;
                            // The label shows FriendlyName, while the tooltip shows FullPath for
                            // the complete location.
                            nameCell.ToolTip = item.FullPath;
                            return nameCell;

                        case SizeColumnIdentifier:
                            var sizeCell = (TextLabelCell)cellView ?? new TextLabelCell(null)
                            {
                                Identifier = SizeColumnIdentifier
                            };

                            // Folders get a blank size. Files show SizeBytes formatted through
                            // FileSize.
                            sizeCell.StringValue = (item.TargetType == TargetType.Folder) ? null : new FileSize(item.SizeBytes).ToString();
                            sizeCell.TextColor = UIExtensions.LightFontColor;
                            return sizeCell;

                        case StatusColumnIdentifier:
                            var statusCell = (TransferItemStatusTableCell)cellView ?? new TransferItemStatusTableCell()
                            {
                                Identifier = StatusColumnIdentifier,
                            };
                            // The status cell is given the whole item rather than a string, so it
                            // can work out its own display.
                            statusCell.Item = item;
                            statusCell.TextColor = UIExtensions.LightFontColor;
                            return statusCell;

                        default:
                            // Any identifier other than the three column constants ends in this
                            // exception.
                            throw new NotImplementedException("Unrecognized Identifier : " + identifier);
                    }
                }
            }
        }
    }
}
