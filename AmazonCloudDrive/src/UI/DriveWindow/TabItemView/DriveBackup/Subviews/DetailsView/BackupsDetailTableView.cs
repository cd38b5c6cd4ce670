/*
 * A generic table of display items whose double-click behavior depends on the constructor that
 * built it. With the scheduled backups view model, folders open through its navigation command;
 * with a transfer list view model, items are revealed through its ViewItem. The columns are name,
 * an optional size and status, and the delegate is told which position status holds, so a subclass
 * that overrides ShowsSizeColumn keeps both in step. Each cell is reused when the table hands back
 * one of the right type, and otherwise it is created with its column's identifier.
 */
using System;
using System.Windows.Input;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using ObjCRuntime;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    /// <summary>
    /// The files of a backup in name, size and status columns. A double click on a folder of a
    /// scheduled backup opens it (drill-down); on a file it reveals the file.
    /// </summary>
    public class BackupsDetailTableView<TDisplayItem> : BaseTransferItemsTableView<TDisplayItem>
        where TDisplayItem : class, IDisplayItem
    {
        protected const string NameColumnIdentifier = "Name";
        protected const string SizeColumnIdentifier = "Size";
        protected const string StatusColumnIdentifier = "Status";

        /// <summary>
        /// Exactly one of these two is set, depending on the constructor.
        /// </summary>
        [CanBeNull] private readonly ICommand _navigationCommand;
        [CanBeNull] private readonly Action<IDisplayItem> _viewItem;
        private DetailTableViewDelegate _delegate;

        public BackupsDetailTableView([NotNull] ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            // Only the command is kept; _viewItem stays null, so double-clicking a file does
            // nothing in this mode.
            _navigationCommand = (scheduledBackupItemsViewModel ?? throw new ArgumentNullException(nameof(scheduledBackupItemsViewModel))).NavigationCommand;
            WireDoubleClick();
        }

        public BackupsDetailTableView([NotNull] TransferItemsViewModel transferItemsViewModel)
        {
            // _navigationCommand stays null, so the folder branch is never taken and every item
            // goes to the CanViewItem check.
            _viewItem = (transferItemsViewModel ?? throw new ArgumentNullException(nameof(transferItemsViewModel))).ViewItem;
            WireDoubleClick();
        }

        private void WireDoubleClick()
        {
            // The selector string must match the Export name below; with Target set to this view,
            // the double-click message reaches TableViewDoubleClicked.
            DoubleAction = new Selector("TableViewDoubleClicked:");
            Target = this;
        }

        [Export("TableViewDoubleClicked:")]
        public void TableViewDoubleClicked(NSObject sender)
        {
            // ClickedRow is negative when the click is not on a row, and the item list may be
            // shorter than the table, so both cases return early.
            var row = ClickedRow;
            if (_displayItems == null || row < 0 || row >= _displayItems.Count)
            {
                return;
            }

            var item = _displayItems[(int)row];
            // A folder the command refuses falls through to the CanViewItem check, like a file.
            if (item is AutoSaveFolderNode folder && _navigationCommand?.CanExecute(folder) == true)
            {
                _navigationCommand.Execute(folder);
            }
            else if (item.CanViewItem)
            {
                _viewItem?.Invoke(item);
            }
        }

        /// <summary>
        /// A subclass returning false drops the size column, and CreateTableViewDelegate moves the
        /// status position to match.
        /// </summary>
        protected virtual bool ShowsSizeColumn => true;

        protected override void CreateTableColumns()
        {
            // The name column starts at 360 points and shrinks to no less than 200.
            AddColumn(new NSTableColumn
            {
                Identifier = NameColumnIdentifier,
                Width = 360,
                MinWidth = 200f,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_filenamecolumntitle }
            });

            if (ShowsSizeColumn)
            {
                AddColumn(new NSTableColumn
                {
                    Identifier = SizeColumnIdentifier,
                    Width = 90,
                    MinWidth = 90f,
                    HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_sizecolumntitle }
                });
            }

            // Status has no start width, only a 160-point minimum.
            AddColumn(new NSTableColumn
            {
                Identifier = StatusColumnIdentifier,
                MinWidth = 160f,
                HeaderCell = new TableHeaderCell { Title = Strings.clouddrive_desktop_statuswindow_statuscolumntitle }
            });
        }

        protected override void CreateTableViewDelegate()
        {
            // Name is column 0, so status is at 2 with the size column and at 1 without it; the
            // field keeps the delegate so Dispose can release it.
            Delegate = _delegate = new DetailTableViewDelegate(DisplayItemsTableDataSource, ShowsSizeColumn ? 2 : 1);
        }

        protected override void Dispose(bool disposing)
        {
            // The delegate is released before the base view is disposed.
            _delegate?.Dispose();
            _delegate = null;
            base.Dispose(disposing);
        }

        private class DetailTableViewDelegate : BaseTransferItemsTableViewDelegate<TDisplayItem>
        {
            private readonly int _statusColumnPosition;

            public DetailTableViewDelegate(DisplayItemsTableViewDataSource<TDisplayItem> dataSource, int statusColumnPosition)
                : base(dataSource)
            {
                _statusColumnPosition = statusColumnPosition;
            }

            protected override int StatusColumnPosition => _statusColumnPosition;

            protected override NSView GetViewForTransferItem(TDisplayItem item, TableCell cellView, string identifier)
            {
                switch (identifier)
                {
                    case NameColumnIdentifier:
                        // A recycled cell of the right type is refilled; otherwise a new one with
                        // a 20-point icon is created.
                        var name = cellView as IconWithLabelTableCell ?? new IconWithLabelTableCell(20f) { Identifier = NameColumnIdentifier };
                        name.StringValue = item.FriendlyName;
                        name.Icon = UIExtensions.GetIconForItem(item);
                        name.TextColor = UIExtensions.PrimaryTextColor;
                        name.ToolTip = item.FullPath;
                        return name;
                    case SizeColumnIdentifier:
                        var size = cellView as TextLabelCell ?? new TextLabelCell { Identifier = SizeColumnIdentifier };
                        // Folders show an empty size, and files show their byte count formatted by
                        // FileSize.
                        size.StringValue = item.TargetType == TargetType.Folder ? null : new FileSize(item.SizeBytes).ToString();
                        size.TextColor = UIExtensions.LightFontColor;
                        return size;
                    case StatusColumnIdentifier:
                        var status = cellView as TransferItemStatusTableCell ?? new TransferItemStatusTableCell { Identifier = StatusColumnIdentifier };
                        status.Item = item;
                        status.TextColor = UIExtensions.LightFontColor;
                        return status;
                    default:
                        // Any identifier besides the three columns throws, so a new column needs
                        // its own case here.
                        throw new NotImplementedException("Unrecognized Identifier : " + identifier);
                }
            }
        }
    }
}
