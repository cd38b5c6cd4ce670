/*
 * Builds and drives the macOS view for the restore (download) tab: a status row with an icon, a
 * one-line message and a progress bar, a scrolling table of transfer items, and a footer with page
 * navigation and action buttons. The constructor takes a RestoreTabViewModel and builds every view
 * at once, lays the views out with Auto Layout constraints, and then wires Rx subscriptions that
 * carry view-model changes onto the main thread and into the controls. Button clicks flow the
 * other way, as published intents, a cancel command, page-selection calls on the transfer items
 * view model, or the DownloadMoreClicked stream exposed to the owner. All subscriptions share one
 * CompositeDisposable, and Dispose releases it before it disposes and clears the controls.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using AppKit;
using Amazon.CloudDrive.Controls;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Utilities;
using CoreGraphics;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore
{
    public class RestoreTransferItemsViewController : NSViewController
    {
        /// <summary>
        /// The icons are static, so they are looked up once and shared by every instance.
        /// UpdateStatusMessageIcon picks among these four, and the downloading icon serves both the
        /// waiting and the transferring states.
        /// </summary>
        private static readonly NSImage _downloadingIcon = NSImage.ImageNamed("download-icon-dark");
        private static readonly NSImage _successIcon = NSImage.ImageNamed("complete-icon-green32");
        private static readonly NSImage _completeWithErrorsIcon = NSImage.ImageNamed("error-icon32");
        private static readonly NSImage _canceledIcon = NSImage.ImageNamed("cancelled-icon-dark32");

        /// <summary>
        /// Source of every bound value and target of page navigation and the cancel command; it is
        /// set once in the constructor and is never null.
        /// </summary>
        private readonly RestoreTabViewModel _restoreTabViewModel;

        /// <summary>
        /// Collects every Rx subscription made in WireEvents so that Dispose can end them together;
        /// it is null before Initialize runs and after Dispose.
        /// </summary>
        private CompositeDisposable _scope;

        /// <summary>
        /// Created in WireEvents from the view model and executed with a null parameter when the
        /// cancel button is clicked.
        /// </summary>
        private ICommand _cancelPendingDownloadCommand;

        private NSImageView _statusIconView;
        private NSTextField _statusDetailLabel;
        private NSProgressIndicator _transferItemsLoadingIndicator;
        /// <summary>
        /// Placed full width under the status row. UpdateTransferProgressBar feeds it a fraction
        /// and hides it whenever no transfer is in progress.
        /// </summary>
        private TransferItemsProgressBarView _transferItemsProgressIndicator;
        /// <summary>
        /// The constraints stack this spinner exactly over the status icon at the same size.
        /// </summary>
        private NSProgressIndicator _itemsAddedIndicator;
        private NSScrollView _tableScrollView;
        /// <summary>
        /// Document view of _tableScrollView. It is built from the view model's
        /// TransferItemsViewModel, the same object whose paging properties drive the footer.
        /// </summary>
        private RestoreTransferItemsTableView _transferItemsTableView;
        private NSView _footerView;
        private NSBox _footerViewTopBorder;
        private NSButton _clearHistoryButton;
        private NSButton _cancelDownloadButton;
        private NSButton _retryFailedButton;
        private NSButton _downloadMoreButton;
        private NSButton _goFirstPageButton;
        private NSButton _goPreviousPageButton;
        private NSButton _goNextPageButton;
        private NSButton _goLastPageButton;
        private NSTextField _currentPageIndicatorLabel;

        public RestoreTransferItemsViewController(RestoreTabViewModel restoreTabViewModel)
        {
            // The argument is checked before Initialize runs because every build and wiring step
            // reads the view model.
            if (restoreTabViewModel == null)
                throw new ArgumentNullException(nameof(restoreTabViewModel));
            _restoreTabViewModel = restoreTabViewModel;
            // The whole view tree is built and wired here in the constructor, so the controls and
            // subscriptions exist as soon as the object does, before the view is ever shown.
            Initialize();
        }

        /// <summary>
        /// Lets the owner react to the Download More button, which this class wires to nothing
        /// else; the null-conditional yields null once Dispose has cleared the button.
        /// </summary>
        public IObservable<Unit> DownloadMoreClicked => _downloadMoreButton?.AsObservable();

        private void Initialize()
        {
            // The root view opts out of autoresizing masks so that whatever hosts it positions it
            // with constraints.
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "RestoreTabViewModel"
            };
            View.SetBackgroundColor(UIExtensions.BackgroundColor);

            // Views must exist before WireEvents runs, since every subscription writes to or
            // listens on one of these controls.
            CreateAndAddViews();
            WireEvents();
        }

        /// <summary>
        /// Adds all three regions first and only then installs the constraints, because AppKit
        /// rejects a constraint between views that do not share a view hierarchy.
        /// LayoutSubtreeIfNeeded then resolves the layout at once, so the frames are set before the
        /// first display.
        /// </summary>
        private void CreateAndAddViews()
        {
            CreateAndAddStatusView();
            CreateAndAddTableView();
            CreateAndAddFooterView();

            View.AddConstraints(GetConstraints());
            View.LayoutSubtreeIfNeeded();
        }

        private void CreateAndAddStatusView()
        {
            // ProportionallyDown shrinks a larger image to fit the 32 by 32 box set in
            // GetConstraints but never enlarges a smaller one.
            _statusIconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = nameof(_statusIconView)
            };

            // Read-only label styled as plain text; WireEvents sets its text and tooltip from the
            // status view model.
            _statusDetailLabel = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(14),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_statusDetailLabel),
                TextColor = UIExtensions.PrimaryTextColor
            };
            // One line with middle truncation keeps the start and end of a long status message
            // visible. The label's trailing edge is capped 10 points inside the view in
            // GetConstraints, so extra text is elided instead of widening the label.
            _statusDetailLabel.Cell.Wraps = false;
            _statusDetailLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            _statusDetailLabel.Cell.UsesSingleLineMode = true;

            _transferItemsProgressIndicator = new TransferItemsProgressBarView
            {
                Identifier = nameof(_transferItemsProgressIndicator)
            };

            // Hidden while stopped, so it appears only while TransferItemsLoading is true,
            // centered over the table.
            _transferItemsLoadingIndicator = new NSProgressIndicator
            {
                Identifier = nameof(_transferItemsLoadingIndicator),
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _itemsAddedIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Identifier = nameof(_itemsAddedIndicator)
            };

            // Later subviews draw above earlier siblings, so the items-added spinner, added after
            // the icon it covers, draws on top of it.
            View.AddSubview(_statusIconView);
            View.AddSubview(_itemsAddedIndicator);
            View.AddSubview(_statusDetailLabel);
            View.AddSubview(_transferItemsProgressIndicator);
            View.AddSubview(_transferItemsLoadingIndicator);
        }

        private void CreateAndAddTableView()
        {
            // The table receives the transfer items view model directly, and this controller does
            // not update the table after this point.
            _transferItemsTableView = new RestoreTransferItemsTableView(_restoreTabViewModel.TransferItemsViewModel);

            // View.Frame only seeds the initial frame, and the constraints set the real size.
            // Horizontal elasticity is off so the table does not bounce sideways, and the overlay
            // scrollers hide when idle.
            _tableScrollView = new NSScrollView(View.Frame)
            {
                DocumentView = _transferItemsTableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                BorderType = NSBorderType.NoBorder,
                Identifier = nameof(_tableScrollView)
            };
            // Clears any registered drag types so the scroll view does not act as a drop target.
            _tableScrollView.UnregisterDraggedTypes();
            View.AddSubview(_tableScrollView);
        }

        private void CreateAndAddFooterView()
        {
            // A strip 120 points high pinned to the bottom of the view. It holds the page row near
            // its top and the action button row along its bottom.
            _footerView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_footerView)
            };

            _footerView.SetBackgroundColor(UIExtensions.BackgroundColor.CGColor);

            // An empty frame is enough because the constraints give the box the footer's full
            // width and a height of 1 point, so it draws a divider along the footer's top edge.
            _footerViewTopBorder = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = UIExtensions.DividerColor,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom
            };

            // Footer view buttons
            _clearHistoryButton =
                DriveButton.SecondaryButton(Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle);
            _clearHistoryButton.Identifier = "DownloadView_ClearHistory_Button";

            _retryFailedButton = DriveButton.SecondaryButton(
                Strings.clouddrive_desktop_statuswindow_retryfailedbuttontitle);
            _retryFailedButton.Identifier = "DownloadView_RetryFailed_Button";

            _cancelDownloadButton = DriveButton.SecondaryButton(
                Strings.clouddrive_desktop_statuswindow_canceldownloadbuttontitle);
            _cancelDownloadButton.Identifier = "DownloadView_Cancel_Button";

            _downloadMoreButton = DriveButton.PrimaryButton(
                Strings.clouddrive_desktop_statuswindow_download_morefolders_buttontitle);
            _downloadMoreButton.Identifier = "DownloadView_DownloadMore_Button";

            // Pagination button configuration
            _goFirstPageButton = DriveButton.HyperlinkButton("<<", 14);
            _goFirstPageButton.Identifier = nameof(_goFirstPageButton);

            _goPreviousPageButton = DriveButton.HyperlinkButton("<", 14);
            _goPreviousPageButton.Identifier = nameof(_goPreviousPageButton);

            _goNextPageButton = DriveButton.HyperlinkButton(">", 14);
            _goNextPageButton.Identifier = nameof(_goNextPageButton);

            _goLastPageButton = DriveButton.HyperlinkButton(">>", 14);
            _goLastPageButton.Identifier = nameof(_goLastPageButton);

            // Shows "selected - total", for example "2 - 5", as written by
            // ManagePagingButtonsVisualStatus. It uses the same single-line, middle-truncating
            // setup as the status label.
            _currentPageIndicatorLabel = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(16),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_currentPageIndicatorLabel),
                TextColor = UIExtensions.PrimaryTextColor
            };
            _currentPageIndicatorLabel.Cell.Wraps = false;
            _currentPageIndicatorLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            _currentPageIndicatorLabel.Cell.UsesSingleLineMode = true;

            // The page controls and action buttons are children of the footer, but the label is
            // centered on the root View. The two centers match because the footer spans View from
            // edge to edge.
            _footerView.AddSubview(_goFirstPageButton);
            _footerView.AddSubview(_goPreviousPageButton);
            _footerView.AddSubview(_goNextPageButton);
            _footerView.AddSubview(_goLastPageButton);
            _footerView.AddSubview(_currentPageIndicatorLabel);

            _footerView.AddSubview(_footerViewTopBorder);
            _footerView.AddSubview(_clearHistoryButton);
            _footerView.AddSubview(_retryFailedButton);
            _footerView.AddSubview(_cancelDownloadButton);
            _footerView.AddSubview(_downloadMoreButton);

            // The footer must be inside View before GetConstraints ties it to View's bottom and to
            // the table's bottom edge.
            View.AddSubview(_footerView);
        }

        /// <summary>
        /// Vertically the stack runs: status icon 14 points below the top at 32 by 32, progress bar
        /// 6 points under it, table from the bar's bottom to the footer's top, and the 120-point
        /// footer at the bottom, so the table takes whatever height is left. For example, a view
        /// 600 points high leaves the table 600 - 14 - 32 - 6 - the bar's height - 120 points.
        /// </summary>
        private NSLayoutConstraint[] GetConstraints()
        {
            // Fixed width of each of the four paging buttons. The row runs first, previous, label,
            // next, last, with 10 points between the label and the inner buttons and the outer
            // buttons flush against them, so the group stays symmetric about the centered label.
            NFloat pagingButtonsWidth = 30;

            // Action buttons: Download More anchors the left end, 20 points in and 12 up from the
            // footer's bottom, and Clear History anchors the right end, 20 points in. Cancel and
            // Retry chain leftward from Clear History with 10-point gaps, and all four share
            // Download More's vertical center. The closing helper constraint is the only link
            // between the left and right groups.
            return new[]
            {
                // Status icon constraints
                NSLayoutConstraint.Create(_statusIconView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Top, 1, 14),
                NSLayoutConstraint.Create(_statusIconView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Leading, 1, 18),
                NSLayoutConstraint.Create(_statusIconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, 32),
                NSLayoutConstraint.Create(_statusIconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, 32),

                // Items added indicator
                NSLayoutConstraint.Create(_itemsAddedIndicator, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _statusIconView, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_itemsAddedIndicator, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _statusIconView, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_itemsAddedIndicator, NSLayoutAttribute.Width, NSLayoutRelation.Equal,
                    _statusIconView, NSLayoutAttribute.Width, 1, 00),
                NSLayoutConstraint.Create(_itemsAddedIndicator, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    _statusIconView, NSLayoutAttribute.Height, 1, 00),

                // Status detail constraints
                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _statusIconView, NSLayoutAttribute.Trailing, 1, 10),
                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _statusIconView, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual,
                    View, NSLayoutAttribute.Trailing, 1, -10),

                // Transfer progress indicator
                NSLayoutConstraint.Create(_transferItemsProgressIndicator, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _statusIconView, NSLayoutAttribute.Bottom, 1, 6),
                NSLayoutConstraint.Create(_transferItemsProgressIndicator, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Left, 1, 0),
                NSLayoutConstraint.Create(_transferItemsProgressIndicator, NSLayoutAttribute.Right,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Right, 1, 0),

                // Table scroll view
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _transferItemsProgressIndicator, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                    _footerView, NSLayoutAttribute.Top, 1, 0),

                // Table loading indicator
                NSLayoutConstraint.Create(_transferItemsLoadingIndicator, NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_transferItemsLoadingIndicator, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.CenterY, 1, 0),

                // Footer view
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, 120),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Bottom, 1, 0),

                // Footer Top border
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _footerView, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                    _footerView, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Width, NSLayoutRelation.Equal,
                    _footerView, NSLayoutAttribute.Width, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, 1),

                // Current page indicator label
                NSLayoutConstraint.Create(_currentPageIndicatorLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_currentPageIndicatorLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _footerView, NSLayoutAttribute.Top, 1, 16),

                // Go previous page button
                NSLayoutConstraint.Create(_goPreviousPageButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    _currentPageIndicatorLabel, NSLayoutAttribute.Leading, 1, -10),
                NSLayoutConstraint.Create(_goPreviousPageButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _goFirstPageButton, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_goPreviousPageButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, pagingButtonsWidth),

                // Go first page button
                NSLayoutConstraint.Create(_goFirstPageButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    _goPreviousPageButton, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_goFirstPageButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _currentPageIndicatorLabel, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_goFirstPageButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, pagingButtonsWidth),

                // Go next page button
                NSLayoutConstraint.Create(_goNextPageButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _currentPageIndicatorLabel, NSLayoutAttribute.Trailing, 1, 10),
                NSLayoutConstraint.Create(_goNextPageButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _currentPageIndicatorLabel, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_goNextPageButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, pagingButtonsWidth),

                // Go last page button
                NSLayoutConstraint.Create(_goLastPageButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _goNextPageButton, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_goLastPageButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _currentPageIndicatorLabel, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_goLastPageButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, pagingButtonsWidth),

                // Download more button
                NSLayoutConstraint.Create(_downloadMoreButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _footerView, NSLayoutAttribute.Leading, 1, 20),
                NSLayoutConstraint.Create(_downloadMoreButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                    _footerView, NSLayoutAttribute.Bottom, 1, -12),

                // Clear history button
                NSLayoutConstraint.Create(_clearHistoryButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    _footerView, NSLayoutAttribute.Trailing, 1, -20),
                NSLayoutConstraint.Create(_clearHistoryButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _downloadMoreButton, NSLayoutAttribute.CenterY, 1, 0),

                // Cancel download button
                NSLayoutConstraint.Create(_cancelDownloadButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    _clearHistoryButton, NSLayoutAttribute.Leading, 1, -10),
                NSLayoutConstraint.Create(_cancelDownloadButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _downloadMoreButton, NSLayoutAttribute.CenterY, 1, 0),

                // Retry failed button
                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    _cancelDownloadButton, NSLayoutAttribute.Leading, 1, -10),
                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _downloadMoreButton, NSLayoutAttribute.CenterY, 1, 0),

                // Ensure Download More button won't overlap with action buttons
                _retryFailedButton.ToTheRightOf(_downloadMoreButton).OrGreaterThan().Plus(10)
            };
        }

        /// <summary>
        /// Subscriptions that read view-model properties switch to RxApp.MainThreadScheduler
        /// because AppKit controls must be changed on the main thread. Those with StartWith also
        /// apply the current value at once, so the controls are correct before the first change
        /// arrives.
        /// </summary>
        private void WireEvents()
        {
            // Created fresh here; disposing this one object in Dispose ends every subscription
            // added below.
            _scope = new CompositeDisposable();
            // Retry is enabled or disabled as RetryErroredEnabled changes. Unlike the StartWith
            // bindings below, no current value is pushed in first.
            _restoreTabViewModel.ObservableForPropertyValue(x => x.RetryErroredEnabled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isEnabled => _retryFailedButton.Enabled = isEnabled)
                .WithScope(_scope);

            // StartWith supplies the current icon so the image is set during construction. An icon
            // value with no case in UpdateStatusMessageIcon throws inside this subscriber.
            _restoreTabViewModel.StatusMessageViewModel.ObservableForPropertyValue(x => x.StatusIcon)
                .StartWith(_restoreTabViewModel.StatusMessageViewModel.StatusIcon)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateStatusMessageIcon)
                .WithScope(_scope);

            // Any property change on the status view model rebuilds the whole message, so the
            // label never needs to know which part changed; a null result shows as an empty label.
            _restoreTabViewModel.StatusMessageViewModel.ObservableForAnyProperty()
                .ToUnit() // We're always sending a Unit, because we don't care what the property was, just that something has changed
                .StartWith(Unit.Default)
                .Select(_ => _restoreTabViewModel.StatusMessageViewModel.BuildCombinedStatusMessageString())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(statusMessageString => _statusDetailLabel.StringValue = statusMessageString ?? string.Empty)
                .WithScope(_scope);

            // The tooltip is bound separately from the label text, so the label can show a
            // truncated line while the tooltip shows whatever StatusMessageToolTipString holds;
            // null becomes an empty string.
            _restoreTabViewModel.StatusMessageViewModel.ObservableForPropertyValue(vm => vm.StatusMessageToolTipString)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(tooltipString => _statusDetailLabel.ToolTip = tooltipString ?? string.Empty)
                .WithScope(_scope);

            // A change to either the selected page or the page count reruns
            // ManagePagingButtonsVisualStatus. StartWith comes after ObserveOn here, so the first
            // run happens synchronously on the constructing thread instead of being scheduled.
            _restoreTabViewModel.TransferItemsViewModel.ObservableForPropertyValue(x => x.SelectedPage)
                .Merge(_restoreTabViewModel.TransferItemsViewModel.ObservableForPropertyValue(x => x.TotalPages)).ToUnit()
                .ObserveOn(RxApp.MainThreadScheduler)
                .StartWith(Unit.Default)
                .Subscribe(_ => ManagePagingButtonsVisualStatus())
                .WithScope(_scope);

            // If the current download changes...
            _restoreTabViewModel.StatusMessageViewModel.ObservableForPropertyValue(x => x.CompletedItemCount)
                .Merge(_restoreTabViewModel.StatusMessageViewModel.ObservableForPropertyValue(x => x.TotalItemCount))
                .ToUnit()
                .ObserveOn(RxApp.MainThreadScheduler)
                .StartWith(Unit.Default)
                .Subscribe(_ => UpdateTransferProgressBar())
                .WithScope(_scope);

            // If the overall status changes (not the percentage one)...
            _restoreTabViewModel.StatusMessageViewModel.ObservableForPropertyValue(x => x.TransferInProgress)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateTransferProgressBar())
                .WithScope(_scope);

            // The spinner follows TransferItemsLoading. Because it is hidden while stopped,
            // StopAnimation also hides it.
            _restoreTabViewModel.TransferItemsViewModel.ObservableForPropertyValue(p => p.TransferItemsLoading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(loading =>
                {
                    if (loading)
                        _transferItemsLoadingIndicator.StartAnimation(this);
                    else
                        _transferItemsLoadingIndicator.StopAnimation(this);
                })
                .WithScope(_scope);

            // The cancel button's title switches to the cancelling text while Cancelling is true,
            // and StartWith sets the right title during construction.
            _restoreTabViewModel.ObservableForPropertyValue(x => x.Cancelling)
                .ObserveOn(RxApp.MainThreadScheduler)
                .StartWith(_restoreTabViewModel.Cancelling)
                .Subscribe(isCancelling => _cancelDownloadButton.Title = isCancelling
                    ? Strings.clouddrive_desktop_statuswindow_cancelingdownloadbuttontitle
                    : Strings.clouddrive_desktop_statuswindow_canceldownloadbuttontitle)
                .WithScope(_scope);

            // Retry and Clear History do not call the view model. PublishIntent turns each click
            // into an intent object, and the lambda supplies that object.
            _retryFailedButton.AsObservable()
                .PublishIntent(() => new RetryErroredDownloadsIntent())
                .WithScope(_scope);

            _clearHistoryButton.AsObservable()
                .PublishIntent(() => new ClearProcessedDownloadsIntent())
                .WithScope(_scope);

            // The command is bound to this view model and kept in a field so the click
            // subscription below can execute it.
            _cancelPendingDownloadCommand = UIExtensions.CreateCommand<CancelManualDownloadsCommand, RestoreTabViewModel>(_restoreTabViewModel);

            // Each click executes the command on the main thread with a null parameter.
            _cancelDownloadButton.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _cancelPendingDownloadCommand.Execute(null))
                .WithScope(_scope);

            // Pagination buttons
            _goFirstPageButton.Activated += (sender, e) => _restoreTabViewModel.TransferItemsViewModel.SelectFirstPage();
            // The page buttons call straight into the transfer items view model. The resulting
            // SelectedPage change comes back through the paging subscription above, which redraws
            // the label and enables or disables the buttons.
            _goPreviousPageButton.Activated += (sender, e) => _restoreTabViewModel.TransferItemsViewModel.SelectPreviousPage();
            _goNextPageButton.Activated += (sender, e) => _restoreTabViewModel.TransferItemsViewModel.SelectNextPage();
            _goLastPageButton.Activated += (sender, e) => _restoreTabViewModel.TransferItemsViewModel.SelectLastPage();

            // Check once a second to see if we should be enabling or disabling the cancel download button.
            Observable.Interval(TimeSpan.FromSeconds(1))
                .Select(_ => _restoreTabViewModel.CancelEnabled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isCancelButtonEnabled => _cancelDownloadButton.Enabled = isCancelButtonEnabled)
                .WithScope(_scope);
        }

        /// <summary>
        /// Pages count from 1. At SelectedPage 1 of 3, first and previous are disabled, next and
        /// last are enabled, and the label shows "1 - 3". At 3 of 3 the reverse holds, and at 1 of
        /// 1 all four buttons are disabled. With zero pages every paging control is hidden.
        /// </summary>
        private void ManagePagingButtonsVisualStatus()
        {
            // Computed once so the chained assignment below gives all five paging controls the
            // same Hidden value.
            bool isTotalPagesZero = _restoreTabViewModel.TransferItemsViewModel.TotalPages == 0;
            _goFirstPageButton.Hidden =
                _goPreviousPageButton.Hidden =
                    _goNextPageButton.Hidden =
                        _goLastPageButton.Hidden =
                            _currentPageIndicatorLabel.Hidden = isTotalPagesZero;
            // Hide all buttons if there're no pages to paginate

            _goFirstPageButton.Enabled = _goPreviousPageButton.Enabled =
                _restoreTabViewModel.TransferItemsViewModel.SelectedPage > 1;
            // Next and last stay enabled only while the selected page is below the total; for
            // example, 2 of 5 enables them and 5 of 5 disables them.
            _goNextPageButton.Enabled = _goLastPageButton.Enabled =
                _restoreTabViewModel.TransferItemsViewModel.SelectedPage <
                _restoreTabViewModel.TransferItemsViewModel.TotalPages;

            // The label is filled even when hidden, so it already holds the right text when pages
            // appear.
            _currentPageIndicatorLabel.StringValue
                = $"{_restoreTabViewModel.TransferItemsViewModel.SelectedPage} - {_restoreTabViewModel.TransferItemsViewModel.TotalPages}";
        }

        /// <summary>
        /// Maps the view model's icon state to one of the four static images and assigns it to the
        /// status icon view.
        /// </summary>
        private void UpdateStatusMessageIcon(TransferStatusMessageIcon transferStatusMessageIcon)
        {
            switch (transferStatusMessageIcon)
            {
                case TransferStatusMessageIcon.Waiting:
                case TransferStatusMessageIcon.Transferring:
                    _statusIconView.Image = _downloadingIcon;
                    break;
                case TransferStatusMessageIcon.Canceled:
                    _statusIconView.Image = _canceledIcon;
                    break;
                case TransferStatusMessageIcon.CompletedWithErrors:
                    _statusIconView.Image = _completeWithErrorsIcon;
                    break;
                case TransferStatusMessageIcon.Succeeded:
                    _statusIconView.Image = _successIcon;
                    break;
                // Any enum value without a case lands here and throws, so a new
                // TransferStatusMessageIcon member needs a matching case above.
                default:
                    throw new NotImplementedException($"No mapping implemented for {transferStatusMessageIcon}");
            }
        }

        /// <summary>
        /// Both the count subscription and the TransferInProgress subscription call this method. It
        /// reads all three values fresh each time, so it does not matter which change triggered it.
        /// For example, 3 completed of 12 gives 0.25, and a total of 0 gives 0 instead of a
        /// division by zero.
        /// </summary>
        private void UpdateTransferProgressBar()
        {
            // If the transfer is still in progress, calculate the new progress percentage.
            bool isTransferInProgress = _restoreTabViewModel.StatusMessageViewModel.TransferInProgress;
            // When no transfer is in progress the fraction is not recomputed, only the bar is
            // hidden, so the bar keeps its last fraction until the next update.
            if (isTransferInProgress)
            {
                // Calculate the progress percentage, but prevent division by zero.
                float calculatedProgressPercentage = _restoreTabViewModel.StatusMessageViewModel.TotalItemCount == 0
                    ? 0
                    : (float)_restoreTabViewModel.StatusMessageViewModel.CompletedItemCount /
                      _restoreTabViewModel.StatusMessageViewModel.TotalItemCount;

                // Update the progress indicator with the calculated percentage.
                _transferItemsProgressIndicator.UpdateProgress(calculatedProgressPercentage);
            }

            // Update the visibility status of the progress indicator.
            _transferItemsProgressIndicator.Hidden = !isTransferInProgress;
        }

        /// <summary>
        /// Disposes the subscription scope first, so no pending callback writes to a control that
        /// is being disposed, and only then the controls themselves.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed objects are released only on an explicit dispose, not when the method runs
            // from a finalizer.
            if (disposing)
            {
                _scope?.Dispose();

                _statusIconView?.Dispose();
                _statusDetailLabel?.Dispose();
                _transferItemsLoadingIndicator?.Dispose();
                _transferItemsProgressIndicator?.Dispose();
                _itemsAddedIndicator?.Dispose();
                _transferItemsTableView?.Dispose();
                _tableScrollView?.Dispose();
                _footerViewTopBorder?.Dispose();
                _clearHistoryButton?.Dispose();
                _cancelDownloadButton?.Dispose();
                _retryFailedButton?.Dispose();
                _downloadMoreButton?.Dispose();
                _goFirstPageButton?.Dispose();
                _goPreviousPageButton?.Dispose();
                _goNextPageButton?.Dispose();
                _goLastPageButton?.Dispose();
                _currentPageIndicatorLabel?.Dispose();
                _footerView?.Dispose();
            }

            // The fields are cleared whether or not disposing is true, so DownloadMoreClicked then
            // returns null and a second Dispose call finds only nulls, which the ?. guards skip.
            _scope = null;
            _statusIconView = null;
            _statusDetailLabel = null;
            _transferItemsLoadingIndicator = null;
            _transferItemsProgressIndicator = null;
            _itemsAddedIndicator = null;
            _transferItemsTableView = null;
            _tableScrollView = null;
            _footerViewTopBorder = null;
            _clearHistoryButton = null;
            _cancelDownloadButton = null;
            _retryFailedButton = null;
            _downloadMoreButton = null;
            _goFirstPageButton = null;
            _goPreviousPageButton = null;
            _goNextPageButton = null;
            _goLastPageButton = null;
            _currentPageIndicatorLabel = null;
            _footerView = null;

            // Runs after this class has released its own controls, leaving the base view
            // controller's cleanup for last.
            base.Dispose(disposing);
        }
    }
}
