/*
 * Shows the popup's notifications as a one-column table with no header and no selection. The table
 * view wires itself to a nested data source and a nested delegate. The data source holds the
 * current notification collection and reports its count as the row count. The delegate reads that
 * same data source to build each cell, pick its height and draw separators. Callers swap the
 * collection through Reload, which then reloads the table. An unhandled notification type or icon
 * is logged and gives an empty cell or a zero-height row rather than an exception.
 */
using AppKit;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Commands;
using CoreGraphics;
using JetBrains.Annotations;
using NullGuard;
using ReactiveUI;
using Splat;
using Strings = Amazon.CloudDrive.Resources.Strings;
using System;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class NotificationsTableView : NSTableView
    {
        /// <summary>
        /// Reuse identifier for row views; CoreGetRowView both looks it up and stamps it on newly
        /// made rows.
        /// </summary>
        private const string NotificationsRowViewIdentifier = "NotificationsRowViewIdentifier";
        /// <summary>
        /// Identifier of the single column; GetViewForItem uses the column's identifier as the cell
        /// reuse identifier.
        /// </summary>
        private const string NotificationsColumnViewIdentifier = "NotificationsColumnViewIdentifier";

        private readonly StatusPopupViewModel _statusPopupViewModel;
        /// <summary>
        /// Kept as fields so Dispose can release them; the delegate reads rows from this same data
        /// source instance.
        /// </summary>
        private NotificationsTableViewDataSource _dataSource;
        private NotificationsTableViewDelegate _delegate;
        private NSTableColumn _notificationsTableColumn;

        public NotificationsTableView([AllowNull] StatusPopupViewModel statusPopupViewModel)
        {
            _statusPopupViewModel = statusPopupViewModel ?? throw new ArgumentNullException(nameof(statusPopupViewModel));

            Initialize();
        }

        private void Initialize()
        {
            // Opts out of autoresizing-mask constraints so layout comes only from explicit
            // constraints.
            TranslatesAutoresizingMaskIntoConstraints = false;

            AllowsColumnResizing = false;
            AllowsColumnReordering = false;
            GridColor = UIExtensions.DividerColor;

            // The data source starts on the view model's collection, and the delegate gets the
            // same data source instance, so both index the same Data even after Reload replaces
            // it.
            DataSource = _dataSource = new NotificationsTableViewDataSource(_statusPopupViewModel.Notifications);
            Delegate = _delegate = new NotificationsTableViewDelegate(_dataSource);

            // No spacing between rows or cells; rows are set apart only by the line DidAddRowView
            // draws.
            IntercellSpacing = CGSize.Empty;

            // The Plain style is set only when the OS version is at least Constants.BigSur; older
            // systems keep the default style.
            if (_statusPopupViewModel.Environment.OSVersion >= Constants.BigSur)
            {
                Style = NSTableViewStyle.Plain;
            }

            // The column takes the table's frame width at creation time, and column resizing is
            // off, so the user cannot change it afterwards.
            _notificationsTableColumn = new NSTableColumn(NotificationsColumnViewIdentifier) { Width = Frame.Width };
            AddColumn(_notificationsTableColumn);

            BackgroundColor = UIExtensions.BackgroundColor;
        }

        /// <summary>
        /// Points the existing data source at a new collection, then reloads so row count, heights
        /// and cells are queried again; a null collection throws before Data is touched, leaving it
        /// unchanged.
        /// </summary>
        public void Reload([AllowNull] SortedObservableCollection<INotification> data)
        {
            _dataSource.Data = data ?? throw new ArgumentNullException(nameof(data));
            ReloadData();
        }

        /// <summary>
        /// Returning null removes the header row, so the table starts directly with the first
        /// notification.
        /// </summary>
        [AllowNull]
        public override NSTableHeaderView HeaderView => null;

        /// <summary>
        /// Child objects are disposed only when disposing is true, but the fields are cleared in
        /// both cases, so the null-conditional calls skip them on any later call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataSource?.Dispose();
                _delegate?.Dispose();
                _notificationsTableColumn?.Dispose();
            }

            _dataSource = null;
            _delegate = null;
            _notificationsTableColumn = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and sizes each row from the shared data source and refuses every row and column
        /// selection.
        /// </summary>
        private class NotificationsTableViewDelegate : NSTableViewDelegate
        {
            /// <summary>
            /// Resolved once from the Splat locator when the class is initialized, then shared by
            /// every delegate instance.
            /// </summary>
            private static readonly ExecuteNotificationIntentCommand ExecuteNotificationIntentCommand = Locator.Current.GetService<ExecuteNotificationIntentCommand>();
            private static readonly DismissNotificationCommand DismissCommand = Locator.Current.GetService<DismissNotificationCommand>();

            /// <summary>
            /// Loaded once per type; ToNotificationImage returns the one matching the
            /// notification's icon value.
            /// </summary>
            private static readonly NSImage _infoIcon = NSImage.ImageNamed("info-blue18");
            private static readonly NSImage _warningIcon = NSImage.ImageNamed("icon-statusWindow-infoWarning");
            private static readonly NSImage _errorIcon = NSImage.ImageNamed("error-icon18");

            private readonly NotificationsTableViewDataSource _dataSource;

            public NotificationsTableViewDelegate(NotificationsTableViewDataSource dataSource)
            {
                _dataSource = dataSource;
            }

            /// <summary>
            /// Reuses a queued row view with the row identifier if MakeView returns one; otherwise
            /// it creates a plain row view tagged with that identifier so it can be reused later.
            /// </summary>
            public override NSTableRowView CoreGetRowView([AllowNull] NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                return tableView.MakeView(NotificationsRowViewIdentifier, this) is NSTableRowView result ? result
                    : new NSTableRowView { Identifier = NotificationsRowViewIdentifier };
            }

            /// <summary>
            /// Only TextNotification rows are rendered. Any other type throws
            /// ArgumentOutOfRangeException, which the catch below logs with the row number before
            /// returning a null view. An unknown icon is handled the same way.
            /// </summary>
            [return: AllowNull]
            public override NSView GetViewForItem([AllowNull] NSTableView tableView, [AllowNull] NSTableColumn tableColumn, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                if (tableColumn == null)
                {
                    throw new ArgumentNullException(nameof(tableColumn));
                }

                try
                {
                    // The row number is cast to int to index Data, the same collection GetRowCount
                    // counts.
                    var notification = _dataSource.Data[(int)row];
                    switch (notification)
                    {
                        case TextNotification textNotification:
                            // Reuses a cell registered under the column identifier, or else
                            // creates one with that identifier so later calls can reuse it.
                            var result = tableView.MakeView(tableColumn.Identifier, this) as StatusPopupCell ?? new StatusPopupCell
                            {
                                Identifier = tableColumn.Identifier
                            };

                            result.Icon = ToNotificationImage(textNotification.Icon);

                            // Dismissible notifications also get the localized dismiss label and a
                            // dismiss action; the intent action is wired in both branches.
                            if (textNotification.IsDismissible)
                            {
                                result.RefreshView(
                                    textNotification.MessageText,
                                    null,
                                    null,
                                    textNotification.IntentText,
                                    () => ExecuteNotificationIntentCommand.Execute(textNotification),
                                    Strings.clouddrive_desktop_statuspopup_notification_dismiss,
                                    () => DismissCommand.Execute(textNotification)
                                );
                            }
                            else
                            {
                                // No dismiss label or action is passed for notifications that
                                // cannot be dismissed.
                                result.RefreshView(
                                    textNotification.MessageText,
                                    null,
                                    null,
                                    textNotification.IntentText,
                                    () => ExecuteNotificationIntentCommand.Execute(textNotification),
                                    null,
                                    null
                                );
                            }

                            return result;

                        default:
                            throw new ArgumentOutOfRangeException($"Notification type not setup yet: {notification.GetType()}");
                    }
                }
                catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException)
                {
                    App.Logger.Error(ex, $"Failed to GetViewForItem for Notifications Table for row: {row}");
                    return null;
                }
            }

            /// <summary>
            /// Every handled notification type shares a fixed height of 50. An unhandled type
            /// throws inside the try and is logged, and the row gets a height of 0.
            /// </summary>
            public override nfloat GetRowHeight([AllowNull] NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                try
                {
                    var notification = _dataSource.Data[(int)row];
                    switch (notification.Type)
                    {
                        case NotificationType.OverQuota:
                        case NotificationType.NearQuota:
                        case NotificationType.UpdateAvailable:
                            return 50;

                        default:
                            throw new ArgumentOutOfRangeException($"RowHeight for Notification type not setup yet: {notification.Type}");
                    }
                }
                catch (Exception e) when (e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
                {
                    App.Logger.Error(e, "Failed to GetRowHeight for Notifications Table");
                    return 0;
                }
            }

            /// <summary>
            /// Draws a 1-point line across the table width on every row except the last. With 3
            /// rows, RowCount - 1 is 2, so rows 0 and 1 get a line and row 2 does not.
            /// </summary>
            public override void DidAddRowView([AllowNull] NSTableView tableView, [AllowNull] NSTableRowView rowView, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                if (rowView == null)
                {
                    throw new ArgumentNullException(nameof(rowView));
                }

                // We don't want to draw a border around the outer edge
                if (row != tableView.RowCount - 1)
                {
                    rowView.DrawSeparator(new CGRect(0, 0, tableView.Frame.Width, 1));
                }
            }

            public override bool ShouldSelectRow([AllowNull] NSTableView tableView, nint row)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                // We don't want any selections, so we return false
                return false;
            }

            public override bool ShouldSelectTableColumn([AllowNull] NSTableView tableView, [AllowNull] NSTableColumn tableColumn)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                if (tableColumn == null)
                {
                    throw new ArgumentNullException(nameof(tableColumn));
                }

                // We don't want any selections, so we return false
                return false;
            }

            /// <summary>
            /// Maps the icon value to one of the three cached images; any other value throws
            /// ArgumentOutOfRangeException, which GetViewForItem catches.
            /// </summary>
            private NSImage ToNotificationImage(NotificationIcon icon)
            {
                switch (icon)
                {
                    case NotificationIcon.Information:
                        return _infoIcon;

                    case NotificationIcon.Warning:
                        return _warningIcon;

                    case NotificationIcon.Error:
                        return _errorIcon;

                    default:
                        throw new ArgumentOutOfRangeException($"Unknown NotificationIcon {icon}");
                }
            }
        }

        /// <summary>
        /// Holds the notification collection that both the table and the delegate read; Reload
        /// replaces it through the Data setter.
        /// </summary>
        private class NotificationsTableViewDataSource : NSTableViewDataSource
        {
            public NotificationsTableViewDataSource([AllowNull] SortedObservableCollection<INotification> notifications)
            {
                Data = notifications;
            }

            [AllowNull]
            public SortedObservableCollection<INotification> Data { get; set; }

            public override nint GetRowCount([AllowNull] NSTableView tableView)
            {
                if (tableView == null)
                {
                    throw new ArgumentNullException(nameof(tableView));
                }

                // A null collection yields zero rows, so the table shows nothing instead of
                // failing.
                return Data?.Count ?? 0;
            }
        }
    }
}
