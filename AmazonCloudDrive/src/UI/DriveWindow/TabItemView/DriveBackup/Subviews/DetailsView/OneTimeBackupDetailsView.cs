/*
 * Shows the details of a one-time backup: a scrolling table of transfer items, a 36-point error
 * banner that can sit above the table, a spinning loading indicator in the centre, and a 50-point
 * footer whose Retry, Cancel and Clear History buttons are laid out from the right edge. The
 * footer, border and spinner are built once in the constructor, while the table is rebuilt on
 * every Load. The error banner is positioned against the table's scroll view, so Load must run
 * before AddErrorBanner or RemoveErrorBanner. The owner reads the click observables, then drives
 * button state, loading state and the banner through the public methods.
 */
using System;
using System.Reactive;

using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Splat;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    public sealed class OneTimeBackupDetailsView : NSView
    {
        /// <summary>
        /// Resolved once from the Splat locator; this view reads it only to pick the footer
        /// background colour.
        /// </summary>
        private readonly DriveWindowViewModel _driveWindowViewModel;

        /// <summary>
        /// Kept so each AddErrorBanner can take the previous banner constraints off before adding
        /// new ones, and so RemoveErrorBanner can drop them.
        /// </summary>
        private NSLayoutConstraint[] _errorBannerViewConstraints;
        private ErrorBannerView _errorBannerView;

        /// <summary>
        /// Kept so AddOrRefreshTableView can remove the old table's constraints before building a
        /// replacement.
        /// </summary>
        private NSLayoutConstraint[] _tableViewConstraints;
        /// <summary>
        /// Held apart from the other table constraints because the error banner swaps it out: while
        /// a banner is shown, the table's top is tied to the banner's bottom instead.
        /// </summary>
        private NSLayoutConstraint _tableScrollViewTopConstraint;
        private NSScrollView _tableScrollView;
        private BackupsDetailTableView<TransferItem> _tableView;

        private NSView _footerViewContainer;
        private NSBox _footerViewTopBorder;
        private NSButton _retryFailedButton;
        private NSButton _cancelButton;
        private NSButton _clearHistoryButton;

        private NSProgressIndicator _loadingIndicator;

        public OneTimeBackupDetailsView()
        {
            _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            Initialize();
        }

        private void Initialize()
        {
            // Auto Layout positions this view, so its autoresizing mask must not produce
            // conflicting constraints.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "OneTimeBackupDetailsView";
            AddSubviews();
        }

        private void AddSubviews()
        {
            _footerViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_footerViewContainer),
                WantsLayer = true,
            };
            // When EnableCXUploadSimplification is set, the footer is transparent; otherwise it
            // gets the shared background colour.
            var backgroundColor = _driveWindowViewModel.EnableCXUploadSimplification ? NSColor.Clear : UIExtensions.BackgroundColor;
            _footerViewContainer.SetBackgroundColor(backgroundColor);

            _footerViewTopBorder = new NSBox
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_footerViewTopBorder),
                FillColor = UIExtensions.DividerColor,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.Custom,
            };

            _retryFailedButton = new CapsuleButtonPrimary()
            {
                Title = Strings.clouddrive_desktop_login_ui_retry_button,
            };

            _cancelButton = new CapsuleButtonSecondary()
            {
                Title = Strings.clouddrive_desktop_cancel,
            };

            _clearHistoryButton = new CapsuleButtonTertiary()
            {
                Title = Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle,
            };

            _footerViewContainer.AddSubview(_retryFailedButton);
            _footerViewContainer.AddSubview(_cancelButton);
            _footerViewContainer.AddSubview(_clearHistoryButton);

            AddSubview(_footerViewTopBorder);
            AddSubview(_footerViewContainer);

            // With IsDisplayedWhenStopped false, the spinner disappears once stopped rather than
            // showing a frozen frame.
            _loadingIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Identifier = nameof(_loadingIndicator),
            };
            // The spinner runs from construction until RefreshLoading(false) is called, so the
            // view reads as loading until told otherwise.
            _loadingIndicator.StartAnimation(this);
            AddSubview(_loadingIndicator);

            // The footer spans the full width at the bottom and is 50 high, with the 1-point
            // border sitting directly on top of it. The buttons chain from right to left: Retry is
            // 25 in from the trailing edge, then Cancel and Clear History each sit 10 to the left
            // of the previous one, all centred vertically.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 50),

                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 1),

                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Trailing, 1, -25),
                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _retryFailedButton, NSLayoutAttribute.Leading, 1, -10),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _retryFailedButton, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_clearHistoryButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _cancelButton, NSLayoutAttribute.Leading, 1, -10),
                NSLayoutConstraint.Create(_clearHistoryButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _cancelButton, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
            });
        }

        /// <summary>
        /// Throws away any existing table and its scroll view, including their constraints, then
        /// builds fresh ones bound to the given view model. This means every Load starts from a
        /// clean table.
        /// </summary>
        private void AddOrRefreshTableView(OneTimeBackupItemsViewModel oneTimeBackupItemsViewModel)
        {
            // Removing the constraints first keeps constraints that point at the old scroll view
            // from staying on this view.
            if (_tableViewConstraints != null)
            {
                RemoveConstraints(_tableViewConstraints);
            }
            _tableViewConstraints = null;

            _tableScrollView?.RemoveFromSuperview();
            _tableScrollView?.Dispose();
            _tableScrollView = null;

            _tableView?.RemoveFromSuperview();
            _tableView?.Dispose();
            _tableView = null;

            // The table is made the scroll view's document view below, so the scroll view handles
            // its scrolling and clipping.
            _tableView = new BackupsDetailTableView<TransferItem>(oneTimeBackupItemsViewModel);
            _tableScrollView = new NSScrollView
            {
                DocumentView = _tableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                BorderType = NSBorderType.NoBorder,
                Identifier = nameof(_tableScrollView),
            };
            // Removes any registered drag types from the scroll view, so it does not act as a drop
            // destination.
            _tableScrollView.UnregisterDraggedTypes();
            AddSubview(_tableScrollView);

            // The table fills the width, less 1 point on the trailing side. Its bottom meets the
            // footer border, and its top starts 8 below this view's top. That top constraint is
            // captured so the error banner can replace it.
            AddConstraints(_tableViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -1),
                _tableScrollViewTopConstraint = NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 8),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerViewTopBorder, NSLayoutAttribute.Top, 1, 0),
            });
        }

        /// <summary>
        /// Shows the banner with the given message, or updates it if one is already shown. The
        /// table's own top constraint is taken out and the banner is pinned between the view's top
        /// and the table, so the table starts 36 points down.
        /// </summary>
        public void AddErrorBanner([NotNull] string errorMessage)
        {
            if (errorMessage == null)
            {
                throw new ArgumentNullException(nameof(errorMessage));
            }

            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }

            // Without this, each repeated call would add a second set of identical banner
            // constraints.
            if (_errorBannerViewConstraints != null)
            {
                RemoveConstraints(_errorBannerViewConstraints);
            }

            // The banner is created only once and then reused; later calls change only its message
            // and constraints.
            if (_errorBannerView == null)
            {
                _errorBannerView = new ErrorBannerView();
                AddSubview(_errorBannerView);
            }

            _errorBannerView.ErrorMessage = errorMessage;

            AddConstraints(_errorBannerViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 36),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.Top, 1, 0),
            });
        }

        /// <summary>
        /// Undoes AddErrorBanner: the banner's constraints come off, the table's 8-point top
        /// constraint from the latest AddOrRefreshTableView goes back on, and the banner is
        /// disposed.
        /// </summary>
        public void RemoveErrorBanner()
        {
            // The constraint is removed before being added back, so it is never on the view twice.
            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }

            if (_errorBannerViewConstraints != null)
            {
                RemoveConstraints(_errorBannerViewConstraints);
            }

            AddConstraint(_tableScrollViewTopConstraint);

            _errorBannerView?.RemoveFromSuperview();
            _errorBannerView?.Dispose();
            _errorBannerView = null;
        }

        [CanBeNull]
        public IObservable<Unit> OnViewErrorsClicked
        {
            // Returns null while no banner exists, so callers must subscribe only after
            // AddErrorBanner. The observable is also lost when RemoveErrorBanner disposes the
            // banner.
            get { return _errorBannerView?.ViewErrorsButton.AsObservable(); }
        }

        [CanBeNull]
        public IObservable<Unit> OnRetryFailedClick
        {
            get { return _retryFailedButton?.AsObservable(); }
        }

        [CanBeNull]
        public IObservable<Unit> OnCancelClick
        {
            get { return _cancelButton?.AsObservable(); }
        }

        [CanBeNull]
        public IObservable<Unit> OnClearHistoryClick
        {
            get { return _clearHistoryButton?.AsObservable(); }
        }

        /// <summary>
        /// Rebuilds the table for the view model, fills it from TransferItems, and asks for a
        /// redraw.
        /// </summary>
        public void Load([NotNull] OneTimeBackupItemsViewModel oneTimeBackupItemsViewModel)
        {
            if (oneTimeBackupItemsViewModel == null)
            {
                throw new ArgumentNullException(nameof(oneTimeBackupItemsViewModel));
            }

            AddOrRefreshTableView(oneTimeBackupItemsViewModel);

            _tableView?.LoadTable(oneTimeBackupItemsViewModel.TransferItems);

            NeedsDisplay = true;
        }

        /// <summary>
        /// The parameter order is retry, cancel, clear history, which differs from the order the
        /// buttons are assigned below; callers must pass arguments in parameter order.
        /// </summary>
        public void RefreshButtons(bool retryFailedEnabled, bool cancelEnabled, bool clearHistoryEnabled)
        {
            _cancelButton.Enabled = cancelEnabled;
            _retryFailedButton.Enabled = retryFailedEnabled;
            _clearHistoryButton.Enabled = clearHistoryEnabled;

            NeedsDisplay = true;
        }

        /// <summary>
        /// Starts or stops the spinner. Stopping it also hides it, because IsDisplayedWhenStopped
        /// is false.
        /// </summary>
        public void RefreshLoading(bool isLoading)
        {
            if (isLoading)
            {
                _loadingIndicator.StartAnimation(this);
            }
            else
            {
                _loadingIndicator.StopAnimation(this);
            }

            NeedsDisplay = true;
        }

        /// <summary>
        /// Child views are disposed only on an explicit dispose, but the fields are cleared in both
        /// cases, so nothing here is used after this call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadingIndicator?.Dispose();

                _tableScrollView?.Dispose();
                _tableView?.Dispose();

                _footerViewContainer?.Dispose();
                _footerViewTopBorder?.Dispose();
                _retryFailedButton?.Dispose();
                _cancelButton?.Dispose();
                _clearHistoryButton?.Dispose();
            }

            _loadingIndicator = null;

            _tableScrollView = null;
            _tableView = null;

            _footerViewContainer = null;
            _footerViewTopBorder = null;
            _retryFailedButton = null;
            _cancelButton = null;
            _clearHistoryButton = null;

            base.Dispose(disposing);
        }
    }
}
