/*
 * Shows restore transfer items in a three-column table of name, size and status, filled from a
 * TransferItemsViewModel. A click on the status column header, with no row clicked or selected,
 * pops up a menu of transfer status filters. Picking a filter checks only that entry and sets the
 * view model's SelectedFilter from the entry's title. The nested delegate builds or reuses a cell
 * view for each column and holds the view model weakly for the status link text, link clicks and
 * the empty-table message.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore
{
    public class RestoreTransferItemsTableView : BaseTransferItemsTableView<TransferItem>
    {
        /// <summary>
        /// These identifiers are matched in the delegate's GetViewForTransferItem; a column with
        /// any other identifier makes it throw.
        /// </summary>
        private const string NameColumnIdentifier = "Name";
        private const string SizeColumnIdentifier = "Size";
        private const string StatusColumnIdentifier = "Status";

        private TransferItemsViewModel _transferItemsViewModel;
        private readonly NSMenu _transferStatusFilterMenu;
        private RestoreTransferItemsTableViewDelegate _delegate;

        public RestoreTransferItemsTableView()
        {
            // The menu is built in the parameterless constructor, so both constructors get it.
            _transferStatusFilterMenu = CreateTransferStatusFilterMenu();
        }

        public RestoreTransferItemsTableView(TransferItemsViewModel transferItemsViewModel) : this()
        {
            // The field is set before LoadTable runs with the view model's items.
            _transferItemsViewModel = transferItemsViewModel ?? throw new ArgumentNullException(nameof(transferItemsViewModel));
            LoadTable(_transferItemsViewModel.TransferItems);
        }

        [Export("TableViewClicked:")]
        public void TableViewClicked(NSObject sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            // The status column is the last of the three, ClickedRow -1 means the header was
            // clicked, and the menu opens only while no row is selected.
            if (ClickedColumn == (ColumnCount - 1) && ClickedRow == -1 && SelectedRow == -1)
            {
                // The menu opens with its first item under the cursor, 10 points in from the
                // header's right edge: for a 650-point header and a 120-point menu, x = 650 - 120
                // - 10 = 520, and y is the header height.
                _transferStatusFilterMenu.PopUpMenu(_transferStatusFilterMenu.ItemAt(0), new CGPoint(HeaderView.Frame.Size.Width - _transferStatusFilterMenu.Size.Width - 10, HeaderView.Frame.Size.Height), HeaderView);
            }
        }

        protected override void InitializeTableView()
        {
            base.InitializeTableView();
            // Sends every table click through the exported selector to TableViewClicked on this
            // instance.
            Action = new Selector("TableViewClicked:");
            Target = this;
        }

        protected override void CreateTableViewDelegate()
        {
            // The delegate is also kept in a field so that Dispose can dispose it.
            Delegate = _delegate = new RestoreTransferItemsTableViewDelegate(DisplayItemsTableDataSource, this);
        }

        protected override void CreateTableColumns()
        {
            var name = new NSTableColumn
            {
                Identifier = NameColumnIdentifier,
                Width = 400,
                MinWidth = 400f,
                HeaderCell = new TableHeaderCell
                {
                    Title = Strings.clouddrive_desktop_statuswindow_filenamecolumntitle
                },
            };
            AddColumn(name);

            var size = new NSTableColumn
            {
                Identifier = SizeColumnIdentifier,
                Width = 90,
                MinWidth = 90f,
                HeaderCell = new TableHeaderCell
                {
                    Title = Strings.clouddrive_desktop_statuswindow_sizecolumntitle
                },
            };
            AddColumn(size);

            // The status column sets only MinWidth, with no starting Width.
            var status = new NSTableColumn
            {
                Identifier = StatusColumnIdentifier,
                MinWidth = 160f,
                HeaderCell = new TableHeaderCell
                {
                    Title = Strings.clouddrive_desktop_statuswindow_statuscolumntitle,
                    Icon = Images.Assets[ImageType.DownCaret]
                },
            };
            status.HeaderCell.AccessibilityIdentifier = "DownloadView_StatusColumn_Button";
            AddColumn(status);
        }

        protected override void Dispose(bool disposing)
        {
            _delegate?.Dispose();
            _delegate = null;
            base.Dispose(disposing);
        }

        private NSMenu CreateTransferStatusFilterMenu()
        {
            var menu = new NSMenu();
            menu.AddItem(CreateMenuItem(TransferItemFilter.All, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Waiting, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Processing, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Completed, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Canceled, ViewModelAssociatedWith.Downloader));
            menu.AddItem(CreateMenuItem(TransferItemFilter.Failed, ViewModelAssociatedWith.Downloader));
            // The All filter starts checked; nothing here sets the view model's SelectedFilter to
            // match.
            menu.ItemAt(0).State = NSCellStateValue.On;

            return menu;
        }

        private NSMenuItem CreateMenuItem(TransferItemFilter filter, ViewModelAssociatedWith viewModel)
        {
            // The localized title is also used in the item's Identifier, and
            // OnStatusMenuItemSelected maps it back to the enum, so that name has to convert back
            // to the same filter.
            var title = filter.EnumToLocalizedName(viewModel);
            return new NSMenuItem(title, OnStatusMenuItemSelected)
            {
                Identifier = "DownloadDetailsView_StatusFilter_" + title + "_MenuItem"
            };
        }

        private void OnStatusMenuItemSelected(object sender, EventArgs e)
        {
            var menuItem = (NSMenuItem)sender;
            foreach (var item in menuItem.Menu.Items)
            {
                // Acts as a radio group: the chosen item is turned on and every other item is
                // turned off.
                item.State = ReferenceEquals(item, menuItem) ? NSCellStateValue.On : NSCellStateValue.Off;
            }

            _transferItemsViewModel.SelectedFilter = TransferItemFilterExtensions.LocalizedNameToEnum(menuItem.Title);
        }

        private class RestoreTransferItemsTableViewDelegate : BaseTransferItemsTableViewDelegate<TransferItem>
        {
            private WeakReference<TransferItemsViewModel> _weakViewModel;

            /// <summary>
            /// Index 2 is the status column, the third column added in CreateTableColumns.
            /// </summary>
            protected override int StatusColumnPosition => 2;

            public RestoreTransferItemsTableViewDelegate(DisplayItemsTableViewDataSource<TransferItem> dataSource, RestoreTransferItemsTableView tableView)
                : base(dataSource)
            {
                // A weak reference, so the delegate does not keep the view model alive.
                _weakViewModel = new WeakReference<TransferItemsViewModel>(tableView._transferItemsViewModel);
            }

            protected override NSView GetViewForTransferItem(TransferItem item, TableCell cellView, string identifier)
            {
                switch (identifier)
                {
                    case NameColumnIdentifier:
                        // A cell view of the right type is reused; otherwise a new one is made and
                        // tagged with the column identifier.
                        if (!(cellView is IconWithLabelTableCell))
                        {
                            cellView = new IconWithLabelTableCell(20f);
                            cellView.Identifier = NameColumnIdentifier;
                        }

                        {
                            var view = (IconWithLabelTableCell)cellView;
                            view.StringValue = item.FriendlyName;
                            view.Icon = UIExtensions.GetIconForItem(item);
                            view.TextColor = UIExtensions.PrimaryTextColor;
                            view.ToolTip = item.FullPath;
                            return view;
                        }

                    case SizeColumnIdentifier:
                        if (!(cellView is TextLabelCell))
                        {
                            cellView = new TextLabelCell();
                            cellView.Identifier = SizeColumnIdentifier;
                        }

                        {
                            var view = (TextLabelCell)cellView;
                            // Items flagged ShowEmptySize get a blank size; all others get the
                            // byte count formatted by FileSize.
                            view.StringValue = item.ShowEmptySize ? null : new FileSize(item.SizeBytes).ToString();
                            view.TextColor = UIExtensions.LightFontColor;
                            return view;
                        }

                    case StatusColumnIdentifier:
                        if (!(cellView is TransferItemStatusTableCell))
                        {
                            cellView = new TransferItemStatusTableCell();
                            cellView.Identifier = StatusColumnIdentifier;
                        }

                        {
                            var view = (TransferItemStatusTableCell)cellView;
                            // If the view model has been collected, the link title and click
                            // action are left as they were.
                            if(_weakViewModel.TryGetTarget(out var viewModel))
                            {
                                view.HyperLinkTitle = viewModel.ViewLinkText;
                                view.HyperlinkClickAction = LinkClickAction;
                            }
                            view.Item = item;
                            view.TextColor = UIExtensions.LightFontColor;
                            return view;
                        }

                    default:
                        throw new NotImplementedException("Unrecognized Identifier : " + identifier);
                }
            }

            public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));

                var rowView = (TableRowView)base.CoreGetRowView(tableView, row);
                // With no data, the base row is cast to TextLabelRowView and shows the empty
                // message for the current filter, for example the message for Failed when that
                // filter is chosen.
                if (_dataSource.Data.Count == 0)
                {
                    var textRowView = (TextLabelRowView)rowView;
                    // Without the view model, the row keeps the text it already had.
                    if (_weakViewModel.TryGetTarget(out var viewModel))
                    {
                        var filter = viewModel.SelectedFilter;
                        textRowView.StringValue = filter.EnumToLocalizeEmptyDisplayItemName(ViewModelAssociatedWith.Downloader);
                    }
                }

                return rowView;
            }

            private void LinkClickAction(IDisplayItem item)
            {
                // The click does nothing once the view model has been collected.
                if (_weakViewModel.TryGetTarget(out var viewModel))
                    viewModel.ViewItem(item);
            }
        }
    }
}
