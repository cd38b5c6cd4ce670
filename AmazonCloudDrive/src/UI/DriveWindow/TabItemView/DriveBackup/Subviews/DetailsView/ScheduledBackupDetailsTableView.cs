/*
 * A macOS AppKit view that shows scheduled backup items. It has a fixed-height header holding a
 * drill-down navigation bar and an auto-upload toggle, a scrolling detail table below it, a
 * centred spinner, and an optional error banner between header and table. LoadSubviews must run
 * first, because it builds the header, table and spinner that RefreshLoading, RefreshTable,
 * RefreshNavigation, the toggle members and the banner methods dereference. RefreshTable passes
 * the view model's DisplayNodes to the table only once loading has finished. The banner methods
 * swap the table's top constraint so the table sits either under the header or under the banner.
 */
using System;
using AppKit;
using Foundation;
using System.Reactive;
using Serilog;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using System.Reactive.Linq;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using System.Windows.Input;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    public class ScheduledBackupDetailsTableView : BaseScheduledBackupDetailsView
    {
        private DrillDownNavigationView _drillDownNavigationView;
        private NSView _headerViewContainer;
        private NSBox _divider;
        private AutoUploadToggle _autoUploadComponent;
        private ErrorBannerView _errorBannerView;
        /// <summary>
        /// Kept so the banner's constraints can be removed before they are re-added with a new
        /// message, or when the banner is taken away.
        /// </summary>
        private NSLayoutConstraint[] _errorBannerViewConstraints;

        private NSLayoutConstraint[] _tableViewConstraints;
        private NSScrollView _tableScrollView;
        /// <summary>
        /// Pins the table's top to the header's bottom. AddErrorBanner removes it so the banner can
        /// sit in between, and RemoveErrorBanner adds it back.
        /// </summary>
        private NSLayoutConstraint _tableScrollViewTopConstraint;
        private DetailTableView<AutoSaveNode> _tableView;
        private NSProgressIndicator _loadingIndicator;

        /// <summary>
        /// In points: the header row is 52 tall, and the divider along its bottom edge is 2 tall
        /// and lies inside that height.
        /// </summary>
        private readonly float HeaderHeight = 52;
        private readonly float HeaderBottomDividerHeight = 2;

        public ScheduledBackupDetailsTableView() : base()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Autoresizing is off, so whoever adds this view must place it with constraints.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "ScheduledBackupDetailsView";
        }

        /// <summary>
        /// Lays out the header as follows. The container spans the full width at the top, 52 high,
        /// with the divider across its bottom. The toggle sits 8 points in from the right and is at
        /// most 250 wide. The navigation bar starts 15 points from the leading edge and is kept at
        /// least 5 points left of the toggle, so a long path cannot overlap it.
        /// </summary>
        private void AddHeaderView()
        {
            _headerViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_headerViewContainer"
            };

            _divider = UIExtensions.NewDivider();

            _drillDownNavigationView = new DrillDownNavigationView();

            _autoUploadComponent = new AutoUploadToggle();

            _headerViewContainer.AddSubview(_divider);
            _headerViewContainer.AddSubview(_drillDownNavigationView);
            _headerViewContainer.AddSubview(_autoUploadComponent);

            AddSubview(_headerViewContainer);

            AddConstraints(new[]
            {
                _headerViewContainer.SameLeadingAs(this),
                _headerViewContainer.SameTopAs(this),
                _headerViewContainer.SameTrailingAs(this),
                _headerViewContainer.WithHeight(HeaderHeight),

                _divider.WithHeight(HeaderBottomDividerHeight),
                _divider.SameBottomAs(_headerViewContainer),
                _divider.SameLeftAs(_headerViewContainer),
                _divider.SameRightAs(_headerViewContainer),

                _autoUploadComponent.SameRightAs(_headerViewContainer).Plus(-8),
                _autoUploadComponent.SameTopAs(_headerViewContainer),
                _autoUploadComponent.SameBottomAs(_headerViewContainer),
                _autoUploadComponent.WithWidth(250).OrLessThan(),

                _drillDownNavigationView.SameLeadingAs(_headerViewContainer).Plus(15),
                _drillDownNavigationView.SameTopAs(_headerViewContainer),
                _drillDownNavigationView.SameBottomAs(_headerViewContainer),
                _drillDownNavigationView.ToTheLeftOf(_autoUploadComponent).OrLessThan().Plus(-5)
            });
        }

        /// <summary>
        /// Tears down any earlier table, removing its constraints first and then the scroll view
        /// and table, before building a new table from the view model. Repeated calls therefore
        /// replace the table instead of stacking a second one.
        /// </summary>
        private void AddTableView(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            if (_tableViewConstraints != null)
            {
                RemoveConstraints(_tableViewConstraints);
            }

            // Cleared so a later call does not try to remove constraints that are already gone.
            _tableViewConstraints = null;

            _tableScrollView?.RemoveFromSuperview();
            _tableScrollView?.Dispose();
            _tableScrollView = null;

            _tableView?.RemoveFromSuperview();
            _tableView?.RemoveAllSubviews();
            _tableView?.Dispose();
            _tableView = null;

            _tableView = new DetailTableView<AutoSaveNode>(scheduledBackupItemsViewModel);

            // Frame is only the starting size; the constraints added below decide the real layout.
            _tableScrollView = new NSScrollView(Frame)
            {
                DocumentView = _tableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HorizontalScrollElasticity = NSScrollElasticity.None, // Stop back-swipe support.
                BorderType = NSBorderType.NoBorder,
                Identifier = "_tableScrollView"
            };

            // The scroll view is taken out of drag-and-drop, so drags over the table are not
            // accepted here.
            _tableScrollView.UnregisterDraggedTypes();
            // With a clear background, redrawing on scroll avoids copying stale pixels, which is
            // why copy-on-scroll is turned off.
            _tableScrollView.ContentView.CopiesOnScroll = false;
            _tableScrollView.SetBackgroundColor(NSColor.Clear);
            AddSubview(_tableScrollView);

            // Insets the table 4 points on each side and 1 from the bottom. The top constraint is
            // stored separately so the banner methods can swap it.
            AddConstraints(_tableViewConstraints = new[]
            {
                _tableScrollView.SameLeadingAs(this).Plus(4),
                _tableScrollView.SameTrailingAs(this).Plus(-4),
                _tableScrollViewTopConstraint = _tableScrollView.Below(_headerViewContainer),
                _tableScrollView.SameBottomAs(this).Plus(-1)
            });
        }

        /// <summary>
        /// Only valid after LoadSubviews; before that _autoUploadComponent is null and reading this
        /// throws.
        /// </summary>
        [CanBeNull]
        public IObservable<bool> OnAutoUploadToggleClick => _autoUploadComponent.OnToggleClick;

        public void SetAutoUploadToggleEnabled(bool enabled)
        {
            _autoUploadComponent.SetAutoUploadToggleEnabled(enabled);
        }

        public void SetAutoSaveToggleOn(bool isOn)
        {
            _autoUploadComponent.IsOn = isOn;
        }

        [CanBeNull] public override IObservable<Unit> OnRetryFailedClicked { get; }

        [CanBeNull] public override IObservable<Unit> OnDrillDownButtonClicked { get; }
        [CanBeNull] public override IObservable<Unit> OnFlatListButtonClicked { get; }

        /// <summary>
        /// Null while no banner is shown. Each read wraps the button of whichever banner exists at
        /// that moment.
        /// </summary>
        [CanBeNull] public override IObservable<Unit> OnViewErrorsClicked => _errorBannerView?.ViewErrorsButton.AsObservable();

        /// <summary>
        /// Because IsDisplayedWhenStopped is false, stopping the animation also hides the spinner.
        /// </summary>
        public override void RefreshLoading(bool isLoading)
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
        /// The header must be built before the table, since the table's top constraint refers to
        /// the header container. The spinner is added last so it draws above the table.
        /// </summary>
        public override void LoadSubviews(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            if (scheduledBackupItemsViewModel == null)
            {
                throw new ArgumentNullException(nameof(scheduledBackupItemsViewModel));
            }

            AddHeaderView();

            AddTableView(scheduledBackupItemsViewModel);

            _loadingIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Identifier = "_loadingIndicator"
            };
            AddSubview(_loadingIndicator);
            AddConstraints(new[]
            {
                _loadingIndicator.CenteredHorizontally(this),
                _loadingIndicator.CenteredVertically(this)
            });

            // SelectedBackup must be set here. An Immediate interval shows the toggle as on, and
            // the spinner keeps running until RefreshLoading(false) or RefreshTable stops it.
            var interval = scheduledBackupItemsViewModel.SelectedBackup.Interval;

            SetAutoSaveToggleOn(interval.Option == IntervalOption.Immediate);
            _loadingIndicator.StartAnimation(this);
        }

        /// <summary>
        /// Drops the table's top constraint and any earlier banner constraints, and reuses an
        /// existing banner view if there is one. It then pins the banner 36 points tall between
        /// header and table, so a second call only replaces the text and the constraints.
        /// </summary>
        public override void AddErrorBanner(string errorMessage)
        {
            if (errorMessage == null)
            {
                throw new ArgumentNullException(nameof(errorMessage));
            }
            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }

            if (_errorBannerViewConstraints != null)
            {
                RemoveConstraints(_errorBannerViewConstraints);
            }

            if (_errorBannerView == null)
            {
                _errorBannerView = new ErrorBannerView();
                AddSubview(_errorBannerView);
            }

            _errorBannerView.ErrorMessage = errorMessage;
            AddConstraints(_errorBannerViewConstraints = new[]
            {
                _errorBannerView.Below(_headerViewContainer),
                _errorBannerView.SameLeadingAs(this),
                _errorBannerView.SameTrailingAs(this),
                _errorBannerView.WithHeight(36),

                _errorBannerView.Above(_tableScrollView)
            });
        }

        /// <summary>
        /// The top constraint is always removed and then re-added. With no banner showing this
        /// changes nothing; with a banner, the banner is detached and disposed and the table snaps
        /// back under the header.
        /// </summary>
        public override void RemoveErrorBanner()
        {
            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }

            if (_errorBannerViewConstraints != null)
            {
                RemoveConstraints(_errorBannerViewConstraints);

                _errorBannerView?.RemoveFromSuperview();
                _errorBannerView?.Dispose();
                _errorBannerView = null;
            }

            AddConstraint(_tableScrollViewTopConstraint);
        }

        /// <summary>
        /// Only marks the view for redraw.
        /// </summary>
        public override void RefreshButtons(bool retryFailedEnabled)
        {
            NeedsDisplay = true;
        }

        /// <summary>
        /// Only marks the view for redraw.
        /// </summary>
        public override void RefreshDrillDownMode(BackupItemsDisplayMode newMode)
        {
            NeedsDisplay = true;
        }

        /// <summary>
        /// Hands the selection and command to the navigation bar, then enables the toggle only at
        /// the top of the drill-down.
        /// </summary>
        public override void RefreshNavigation([CanBeNull]AutoSaveFolderNode selectedNode, ICommand navigationCommand)
        {
            if (navigationCommand == null)
            {
                throw new ArgumentNullException(nameof(navigationCommand));
            }

            _drillDownNavigationView.RefreshNavigation(selectedNode, navigationCommand);

            // A null selection or a node without a parent counts as the root and gives true; a
            // node inside a subfolder gives false, which disables the toggle.
            var root = selectedNode?.Parent == null;

            SetAutoUploadToggleEnabled(root);
        }

        /// <summary>
        /// The spinner state is synced first. While loading, or when DisplayNodes is null, the
        /// table keeps its previous rows. The finally block requests a redraw even on an early
        /// return or an exception.
        /// </summary>
        public override void RefreshTable(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            if (scheduledBackupItemsViewModel == null)
            {
                throw new ArgumentNullException(nameof(scheduledBackupItemsViewModel));
            }

            try
            {
                RefreshLoading(scheduledBackupItemsViewModel.IsLoading);

                if (scheduledBackupItemsViewModel.IsLoading || scheduledBackupItemsViewModel.DisplayNodes == null)
                {
                    return;
                }

                _tableView.LoadTable(scheduledBackupItemsViewModel.DisplayNodes);
            }
            finally
            {
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Expects a ScheduledBackupItem; the header icons show real-time mode when its interval
        /// option is Immediate.
        /// </summary>
        public void RefreshHeaderIcons(IBackupItem backupItem)
        {
            if (backupItem == null)
            {
                throw new ArgumentNullException(nameof(backupItem));
            }

            var realTimeEnabled = (backupItem as ScheduledBackupItem).Interval.Option == IntervalOption.Immediate;

            _drillDownNavigationView.RefreshHeaderIcons(realTimeEnabled);
        }

        /// <summary>
        /// Child views are disposed only on the disposing path, but the fields are cleared on both
        /// paths before base.Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadingIndicator?.Dispose();
                _headerViewContainer?.Dispose();
                _autoUploadComponent?.Dispose();
                _tableScrollView?.Dispose();
                _tableView?.Dispose();
            }

            _loadingIndicator = null;
            _headerViewContainer = null;
            _autoUploadComponent = null;
            _tableScrollView = null;
            _tableView = null;

            base.Dispose(disposing);
        }
    }
}
