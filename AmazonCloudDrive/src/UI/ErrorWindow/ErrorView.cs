/*
 * Root view of the error window: a scrolling table of errored items stacked above a 60-point
 * footer that holds the Close and Retry All buttons. The constructor builds the footer before the
 * table because the table's scroll view is laid out relative to _footerView. Button clicks are
 * exposed as observables for the owning controller to subscribe to. ReloadTable feeds a new
 * collection into the existing table instead of rebuilding it. Dispose releases the subviews and
 * clears the fields, after which the observables and ReloadTable yield null or do nothing.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;

namespace Amazon.CloudDrive.UI.ErrorWindow
{
    public class ErrorView<TDisplayItem> : NSView where TDisplayItem : IDisplayItem
    {
        private NSView _footerView;
        private NSButton _closeButton;
        private NSButton _retryAllButton;
        private BackupsErrorTableView<TDisplayItem> _tableView;
        private NSScrollView _tableScrollView;

        public ErrorView([NotNull] ErrorWindowViewModel viewModel, [NotNull] RangeObservableCollection<TDisplayItem> displayItems)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            
            if (displayItems == null) throw new ArgumentNullException(nameof(displayItems));
            
            // Layer backing is needed for the background color set next.
            WantsLayer = true;
            CanDrawSubviewsIntoLayer = true;
            this.SetBackgroundColor(UIExtensions.BackgroundColor);

            // This order matters: AddTable constrains the scroll view above _footerView, which
            // must already exist.
            AddFooter();
            AddTable(viewModel, displayItems);
        }

        public void ReloadTable([NotNull] RangeObservableCollection<TDisplayItem> displayItems)
        {
            if (displayItems == null) throw new ArgumentNullException(nameof(displayItems));
            
            // After Dispose, _tableView is null, so this call does nothing.
            _tableView?.LoadTable(displayItems);
        }

        #region Private Methods
        
        private void AddTable(ErrorWindowViewModel viewModel, RangeObservableCollection<TDisplayItem> displayItems)
        {
            _tableView = new BackupsErrorTableView<TDisplayItem>(viewModel);

            _tableView.LoadTable(displayItems);

            // The initial frame is only a starting size. Once autoresizing translation is off, the
            // constraints added below decide the scroll view's layout.
            _tableScrollView = new NSScrollView(Frame)
            {
                DocumentView = _tableView,
                // This name is used as a hook by automation
                Identifier = "_tableScrollView",
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                AutohidesScrollers = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                BorderType = NSBorderType.NoBorder
            };
            
            // To avoid scroll view dragging issues...
            _tableScrollView.UnregisterDraggedTypes();
            
            AddSubview(_tableScrollView);
            
            // The scroll view fills the width from the top edge down to the footer, so the table
            // takes whatever height the 60-point footer leaves.
            AddConstraints(new NSLayoutConstraint[]
            {
                _tableScrollView.SameLeadingAs(this),
                _tableScrollView.SameTrailingAs(this),
                _tableScrollView.SameTopAs(this),
                _tableScrollView.Above(_footerView)
            });
        }
        
        private void AddFooter()
        {
            _footerView = new NSView {Identifier = "_footerView", TranslatesAutoresizingMaskIntoConstraints = false};
            _footerView.SetBackgroundColor(Theme.Colors.Background.GetNSColor());
            
            _retryAllButton = new CapsuleButtonPrimary {Title = Strings.clouddrive_desktop_retryall};
            _closeButton = new CapsuleButtonTertiary {Title = Strings.clouddrive_desktop_close};
            
            _footerView.AddSubview(_retryAllButton);
            _footerView.AddSubview(_closeButton);

            AddSubview(_footerView);
            
            // Retry All sits 12 points in from the footer's trailing edge, with Close 12 points to
            // its left, and both are centered vertically. The footer spans the full width along
            // the bottom at a fixed 60-point height.
            AddConstraints(new NSLayoutConstraint[]
            {
                _retryAllButton.SameTrailingAs(_footerView).Plus(-12),
                _retryAllButton.CenteredVertically(_footerView),
                _closeButton.ToTheLeftOf(_retryAllButton).Plus(-12),
                _closeButton.CenteredVertically(_footerView),
                _footerView.SameLeadingAs(this),
                _footerView.SameTrailingAs(this),
                _footerView.SameBottomAs(this),
                _footerView.WithHeight(60)
            });
        }
        
        #endregion
        
        #region IViewService
        
        /// <summary>
        /// These are null once Dispose has cleared the buttons, so they must be subscribed to while
        /// the view is alive. The controller does this in its constructor.
        /// </summary>
        public IObservable<Unit> RetryAllButtonClick => _retryAllButton?.AsObservable();
        public IObservable<Unit> CloseButtonClick => _closeButton?.AsObservable();

        /// <summary>
        /// Views are disposed only on an explicit Dispose. The fields are cleared on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _closeButton?.Dispose();
                _retryAllButton?.Dispose();
                _footerView?.Dispose();
                _tableView?.Dispose();
                _tableScrollView?.Dispose();
            }
            
            _footerView = null;
            _closeButton = null;
            _retryAllButton = null;
            _tableView = null;
            _tableScrollView = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
