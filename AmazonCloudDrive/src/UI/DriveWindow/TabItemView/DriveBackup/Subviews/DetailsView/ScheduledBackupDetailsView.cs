/*
 * Builds and drives an AppKit details view for a scheduled backup. It has a 40-point header with a
 * breadcrumb and two display-mode buttons, a scrollable table of backup items, a 56-point footer
 * with a retry button, an optional error banner and a centered spinner. The constructor only sets
 * up the view itself. LoadSubviews must run before the refresh methods, RefreshButtons or the
 * click observables, because they use the fields it creates. The table's top constraint is kept on
 * its own so AddErrorBanner can place the banner between the header and the table, and
 * RemoveErrorBanner can undo that. RefreshNavigation rebuilds the breadcrumb from the selected
 * node each time it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    /// <summary>
    /// Concrete details view; it overrides the observables and the Load, Refresh and error-banner
    /// members declared by BaseScheduledBackupDetailsView.
    /// </summary>
    public class ScheduledBackupDetailsView : BaseScheduledBackupDetailsView
    {
        #region Private Fields

        private NSView _headerViewContainer;
        private NSStackView _drilldownNavigationStackView;
        private NSBox _divider;
        private DriveButton _breadcrumbOverflowButton;
        private NSImageView _breadcrumbRightCaret;
        private StackView _parentNavStackView;
        private NSImageView _parentNavRightCaret;
        private NSStackView _selectedFolderStackView;
        private DriveButton _drilldownButton;
        private DriveButton _flatListButton;
        private ErrorBannerView _errorBannerView;
        /// <summary>
        /// The five constraints that place the current error banner; AddErrorBanner replaces them
        /// and RemoveErrorBanner detaches them.
        /// </summary>
        private NSLayoutConstraint[] _errorBannerViewConstraints;
        /// <summary>
        /// The four constraints that pin the table's scroll view; kept so AddTableView can remove
        /// them before it builds a new table.
        /// </summary>
        private NSLayoutConstraint[] _tableViewConstraints;
        private NSScrollView _tableScrollView;
        /// <summary>
        /// Joins the table's top to the header's bottom. It is also one of _tableViewConstraints,
        /// and the error-banner methods detach and re-add it on its own.
        /// </summary>
        private NSLayoutConstraint _tableScrollViewTopConstraint;
        private BackupsDetailTableView<AutoSaveNode> _tableView;
        private NSView _footerViewContainer;
        private NSBox _footerViewTopBorder;
        private NSButton _retryFailedButton;
        private NSProgressIndicator _loadingIndicator;

        /// <summary>
        /// Resolved once in the constructor; its EnableCXUploadSimplification flag is read while
        /// the footer and the table are built.
        /// </summary>
        private readonly DriveWindowViewModel _driveWindowViewModel;

        #endregion Private Fields

        #region Public Constructors

        public ScheduledBackupDetailsView()
        {
            // Resolved through the Splat service locator, so a DriveWindowViewModel must be
            // registered before this view is created; AddFooterView and AddTableView dereference
            // it.
            _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            Initialize();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Only the view itself is set up here; every subview waits for LoadSubviews.
        /// </summary>
        private void Initialize()
        {
            // The parent positions this view with Auto Layout constraints, not with its
            // autoresizing mask.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = nameof(ScheduledBackupDetailsView);
        }

        /// <summary>
        /// Lays out the header right to left. The drill-down button sits 15 points in from the
        /// trailing edge and the flat-list button 4 points to its left. The breadcrumb stack starts
        /// 15 points from the leading edge and stops at least 5 points before the flat-list button.
        /// A 1-point divider runs along the header's bottom.
        /// </summary>
        private void AddHeaderView()
        {
            _headerViewContainer = new NSView { TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(_headerViewContainer) };

            _divider = UIExtensions.NewDivider();
            
            _drilldownNavigationStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Identifier = nameof(_drilldownNavigationStackView),
                Spacing = 4,
                Distribution = NSStackViewDistribution.FillProportionally
            };

            // 24×24 image button with 2 points of padding each way; RefreshDrillDownMode later
            // sets its background to mark the active mode.
            _drilldownButton = DriveButton.ImageButton(Images.Assets[ImageType.DrillDown], new CGSize(24, 24));
            _drilldownButton.HoverBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 0xff);
            _drilldownButton.Identifier = "BackupView_DrillDown_Button";
            _drilldownButton.ToolTip = Strings.clouddrive_desktop_backupdetailsview_drilldown;
            _drilldownButton.HorizontalPadding = 2;
            _drilldownButton.VerticalPadding = 2;

            _flatListButton = DriveButton.ImageButton(Images.Assets[ImageType.FlatList], new CGSize(24, 24));
            _flatListButton.HoverBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 0xff);
            _flatListButton.ToolTip = Strings.clouddrive_desktop_backupdetailsview_flatlist;
            _flatListButton.Identifier = "BackupView_FlatList_Button";
            _flatListButton.HorizontalPadding = 2;
            _flatListButton.VerticalPadding = 2;
            
            // Subviews are added before the constraints below because AppKit can only install a
            // constraint between views that share an ancestor.
            _headerViewContainer.AddSubview(_drilldownNavigationStackView);
            _headerViewContainer.AddSubview(_flatListButton);
            _headerViewContainer.AddSubview(_drilldownButton);
            _headerViewContainer.AddSubview(_divider);
            AddSubview(_headerViewContainer);
            
            // The breadcrumb's trailing edge is an upper bound, not a fixed position. A long path
            // therefore gets compressed against the buttons rather than overlapping them.
            AddConstraints(
                _headerViewContainer.SameLeadingAs(this),
                _headerViewContainer.SameTopAs(this),
                _headerViewContainer.SameTrailingAs(this),
                _headerViewContainer.WithHeight(40),
                _divider.WithHeight(1),
                _divider.SameLeadingAs(this),
                _divider.SameTrailingAs(this),
                _divider.SameBottomAs(_headerViewContainer),
                _flatListButton.ToTheLeftOf(
                    _drilldownButton).Plus(-4),
                _flatListButton.CenteredVertically(_headerViewContainer),
                _drilldownButton.SameTrailingAs(_headerViewContainer).Plus(-15),
                _drilldownButton.CenteredVertically(_headerViewContainer),
                _drilldownNavigationStackView.SameLeadingAs(_headerViewContainer).Plus(15),
                _drilldownNavigationStackView.SameTopAs(_headerViewContainer),
                _drilldownNavigationStackView.SameBottomAs(_headerViewContainer),
                _drilldownNavigationStackView.ToTheLeftOf(_flatListButton).OrLessThan().Plus(-5));
        }

        /// <summary>
        /// Builds a 56-point bar pinned to the bottom, with a 1-point border along its top and the
        /// retry button 25 points in from the trailing edge, centered vertically. AddTableView
        /// anchors the table's bottom to that border, so this must run before it.
        /// </summary>
        private void AddFooterView()
        {
            _footerViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_footerViewContainer),
                WantsLayer = true
            };

            // Add another NSBox to enable background color
            if (_driveWindowViewModel.EnableCXUploadSimplification)
            {
                // With the flag off, no background colour is set here and the layer keeps its
                // default.
                _footerViewContainer.SetBackgroundColor(NSColor.Clear);
            }

            _footerViewTopBorder = UIExtensions.NewDivider();

            // Starts disabled; only RefreshButtons turns it on.
            _retryFailedButton = new Controls.Buttons.CapsuleButtonPrimary {Title = Strings.clouddrive_desktop_login_ui_retry_button, Enabled=false};
            _retryFailedButton.Identifier = "BackupView_RetryFailed_Button";

            _footerViewContainer.AddSubview(_footerViewTopBorder);
            _footerViewContainer.AddSubview(_retryFailedButton);

            AddSubview(_footerViewContainer);
            AddConstraints(
                _footerViewContainer.SameLeadingAs(this),
                _footerViewContainer.SameTrailingAs(this),
                _footerViewContainer.WithHeight(56),
                _footerViewContainer.SameBottomAs(this),
                _footerViewTopBorder.WithHeight(1),
                _footerViewTopBorder.SameLeadingAs(_footerViewContainer),
                _footerViewTopBorder.SameTrailingAs(_footerViewContainer),
                _footerViewTopBorder.SameTopAs(_footerViewContainer),
                _retryFailedButton.SameTrailingAs(_footerViewContainer).Plus(-25),
                _retryFailedButton.CenteredVertically(_footerViewContainer));
        }

        /// <summary>
        /// Replaces any existing table. The old constraints, scroll view and table are detached and
        /// disposed first, then a new table bound to the given view model is wrapped in a new
        /// scroll view. The table's top is tied to the header and its bottom to the footer border,
        /// so both must already exist.
        /// </summary>
        private void AddTableView(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            // The old constraints are removed before their views are disposed so that no
            // constraint keeps pointing at a released view.
            if (_tableViewConstraints != null)
            {
                RemoveConstraints(_tableViewConstraints);
            }
            _tableViewConstraints = null;
            _tableScrollView?.RemoveFromSuperview();
            _tableScrollView?.Dispose();
            _tableScrollView = null;
            _tableView?.RemoveFromSuperview();
            _tableView?.RemoveAllSubviews();
            _tableView?.Dispose();
            _tableView = null;
            _tableView = new BackupsDetailTableView<AutoSaveNode>(scheduledBackupItemsViewModel);
            // The starting frame is this view's frame; the constraints added below decide the
            // final size.
            _tableScrollView = new NSScrollView(Frame)
            {
                DocumentView = _tableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                BorderType = NSBorderType.NoBorder,
                Identifier = nameof(_tableScrollView)
            };
            // The scroll view does not take part in drag and drop.
            _tableScrollView.UnregisterDraggedTypes();

            // Add another NSBox to enable background color
            if (_driveWindowViewModel.EnableCXUploadSimplification)
            {
                _tableScrollView.SetBackgroundColor(NSColor.Clear);
            }

            AddSubview(_tableScrollView);
            // The table fills the space between the header and the footer border. With the flag
            // on, its trailing edge stops 1 point short: for example, in a 600-point-wide view it
            // ends at x = 599.
            _tableViewConstraints = new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading,
                    1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing,
                    1, _driveWindowViewModel.EnableCXUploadSimplification ? -1 : 0),
                // Keep a reference so we can remove it when showing the error
                _tableScrollViewTopConstraint = NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _headerViewContainer, NSLayoutAttribute.Bottom,
                    1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal, _footerViewTopBorder, NSLayoutAttribute.Top,
                    1, 0)
            };
            // Installed as one group so the next AddTableView call can remove exactly these.
            AddConstraints(_tableViewConstraints);
        }

        /// <summary>
        /// Rebuilds the breadcrumb's leftmost part: a "more" button whose menu lists the
        /// grandparent folders, followed by a caret. The previous button, its menu and its caret
        /// are always torn down first. When grandParents is null or empty, nothing is added. The
        /// sequence is enumerated twice, once by Any and once by the loop.
        /// </summary>
        private void RefreshOverflowNavigation(IEnumerable<AutoSaveFolderNode> grandParents, ICommand navigationCommand)
        {
            _breadcrumbOverflowButton?.RemoveFromSuperview();
            _breadcrumbOverflowButton?.Menu?.RemoveAllItems();
            _breadcrumbOverflowButton?.Menu?.Dispose();
            _breadcrumbOverflowButton?.Dispose();
            _breadcrumbOverflowButton = null;
            _breadcrumbRightCaret?.RemoveFromSuperview();
            _breadcrumbRightCaret?.Dispose();
            _breadcrumbRightCaret = null;
            if (grandParents == null || !grandParents.Any())
            {
                return;
            }
            _breadcrumbOverflowButton = DriveButton.ImageButton(Images.Assets[ImageType.ThreeHorizontalDotsGray], new CGSize(18, 18));
            _breadcrumbOverflowButton.HoverBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary5, 0xff);
            _breadcrumbOverflowButton.ActiveBackgroundColor = UIExtensions.GetNSColor(Theme.Colors.Secondary4, 0xff);
            _breadcrumbOverflowButton.HorizontalPadding = 8;
            _breadcrumbOverflowButton.Identifier = nameof(_breadcrumbOverflowButton);
            // Priority 1000 is required, so this button keeps its width. When space runs short,
            // the parent name (600) and then the selected name (601) compress instead.
            _breadcrumbOverflowButton.SetContentCompressionResistancePriority(1000,
                NSLayoutConstraintOrientation.Horizontal);
            _drilldownNavigationStackView.AddArrangedSubview(_breadcrumbOverflowButton);
            _drilldownNavigationStackView.AddConstraints(_breadcrumbOverflowButton.SameHeightAs(_drilldownNavigationStackView));
            NSMenu menu = new();
            foreach (AutoSaveFolderNode node in grandParents)
            {
                // Each foreach iteration has its own node variable, so each menu item runs
                // navigationCommand with the folder it shows, in enumeration order.
                menu.AddItem(new NSMenuItem(node.FriendlyName, (_, _) =>
                {
                    navigationCommand?.Execute(node);
                }));
            }
            _breadcrumbOverflowButton.Menu = menu;
            // Opens the menu with its first item positioned at (-10, button height + 10) in the
            // button's coordinates. The Any check above guarantees that ItemAt(0) exists.
            _breadcrumbOverflowButton.Activated += (_, _) =>
            {
                _breadcrumbOverflowButton.Menu.PopUpMenu(
                    _breadcrumbOverflowButton.Menu.ItemAt(0),
                    new CGPoint(-10, _breadcrumbOverflowButton.Frame.Height + 10),
                    _breadcrumbOverflowButton);
            };
            _breadcrumbRightCaret = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.RightCaret],
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = nameof(_breadcrumbRightCaret)
            };
            _drilldownNavigationStackView.AddArrangedSubview(_breadcrumbRightCaret);
        }

        /// <summary>
        /// Adds the parent folder as a clickable icon-and-name entry followed by a caret. The old
        /// entry and caret are always removed first, and nothing is added when parentNode is null.
        /// The entry is at least 50 points wide and matches the breadcrumb stack's height.
        /// </summary>
        private void RefreshParentNavigation(AutoSaveFolderNode parentNode, ICommand navigationCommand)
        {
            _parentNavStackView?.RemoveFromSuperview();
            _parentNavStackView?.Dispose();
            _parentNavStackView = null;
            _parentNavRightCaret?.RemoveFromSuperview();
            _parentNavRightCaret?.Dispose();
            _parentNavRightCaret = null;
            if (parentNode == null)
            {
                return;
            }
            _parentNavStackView = new StackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Identifier = nameof(_parentNavStackView),
                Spacing = 4
            };
            var parentFolderIcon = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.FolderDarkGray24]
            };
            var parentFolderName = UIExtensions.NewInstruction(parentNode.FriendlyName);
            // Priority 600 sits just below the selected name's 601, so the parent name gives up
            // width first.
            parentFolderName.SetContentCompressionResistancePriority(600, NSLayoutConstraintOrientation.Horizontal);
            _parentNavStackView.SetViews(new NSView[]
            {
                parentFolderIcon,
                parentFolderName
            }, NSStackViewGravity.Leading);
            _parentNavStackView.Click += (_, _) =>
            {   // Go to the selected parent when clicked.
                navigationCommand?.Execute(parentNode);
            };
            // The name turns the Primary colour while the pointer is over the entry and goes back
            // to Secondary1 when it leaves.
            _parentNavStackView.MouseEnter += (_, _) =>
            {
                parentFolderName.TextColor = UIExtensions.GetNSColor(Theme.Colors.Primary, 0xFF);
            };
            _parentNavStackView.MouseExit += (_, _) =>
            {
                parentFolderName.TextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1, 0xFF);
            };
            // Appended after any overflow button, so the stack reads grandparents, then parent,
            // then selected.
            _drilldownNavigationStackView.AddArrangedSubview(_parentNavStackView);
            _drilldownNavigationStackView.AddConstraints(
                // Set parent folder icon width to 20
                parentFolderIcon.WithWidth(20),
                _parentNavStackView.WithWidth(50).OrGreaterThan(),
                _parentNavStackView.SameTopAs(_drilldownNavigationStackView),
                _parentNavStackView.SameBottomAs(_drilldownNavigationStackView));
            _parentNavRightCaret = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.RightCaret],
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = nameof(_parentNavRightCaret)
            };
            _drilldownNavigationStackView.AddArrangedSubview(_parentNavRightCaret);
        }

        /// <summary>
        /// Adds the current folder as the last breadcrumb element: a folder icon and a bold
        /// 14-point name with 4 points of inset on each side. It has no click handler. Nothing is
        /// added when selectedNode is null.
        /// </summary>
        private void RefreshSelectedNode(AutoSaveFolderNode selectedNode)
        {
            _selectedFolderStackView?.RemoveFromSuperview();
            _selectedFolderStackView?.Dispose();
            _selectedFolderStackView = null;
            if (selectedNode == null)
            {
                return;
            }
            _selectedFolderStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Identifier = nameof(_parentNavStackView),
                Spacing = 4,
                EdgeInsets = new NSEdgeInsets(0, 4, 0, 4)
            };
            var selectedNodeFolderIcon = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.FolderDarkGray24]
            };
            var selectedNodeFolderName = UIExtensions.NewInstruction(selectedNode.FriendlyName);
            selectedNodeFolderName.Font = NSFont.BoldSystemFontOfSize(14);
            // Priority 601 is one above the parent name's, so this name is the last text to
            // truncate.
            selectedNodeFolderName.SetContentCompressionResistancePriority(601, NSLayoutConstraintOrientation.Horizontal);
            _selectedFolderStackView.SetViews(new NSView[]
            {
                selectedNodeFolderIcon,
                selectedNodeFolderName
            }, NSStackViewGravity.Leading);
            _selectedFolderStackView.AddConstraints(
                // Set selected folder icon width to 20
                selectedNodeFolderIcon.WithWidth(20));
            // Added last because RefreshNavigation calls the three breadcrumb builders in
            // left-to-right order.
            _drilldownNavigationStackView.AddArrangedSubview(_selectedFolderStackView);
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Each of these observables is null until LoadSubviews has created its button, so
        /// subscribe only after LoadSubviews.
        /// </summary>
        [CanBeNull] public override IObservable<Unit> OnRetryFailedClicked => _retryFailedButton?.AsObservable();

        [CanBeNull] public override IObservable<Unit> OnDrillDownButtonClicked => _drilldownButton?.AsObservable();

        [CanBeNull] public override IObservable<Unit> OnFlatListButtonClicked => _flatListButton?.AsObservable();

        /// <summary>
        /// The banner exists only while an error is shown, and each AddErrorBanner after a removal
        /// creates a new banner. A subscription stays tied to the banner it was taken from.
        /// </summary>
        [CanBeNull] public override IObservable<Unit> OnViewErrorsClicked => _errorBannerView?.ViewErrorsButton.AsObservable();

        /// <inheritdoc cref="BaseScheduledBackupDetailsView.RefreshLoading"/>
        public override void RefreshLoading(bool isLoading)
        {
            // IsDisplayedWhenStopped is false, so stopping the spinner also hides it.
            if (isLoading)
            {
                _loadingIndicator.StartAnimation(this);
            } else
            {
                _loadingIndicator.StopAnimation(this);
            }
            NeedsDisplay = true;
        }

        /// <summary>
        /// Builds every subview in dependency order. The header and footer come first because the
        /// table is anchored to both. The spinner is added last so it draws above the table, and it
        /// starts animating at once; it keeps spinning until RefreshTable or RefreshLoading reports
        /// that loading has finished.
        /// </summary>
        public override void LoadSubviews(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            // [NullGuard] All public methods should have this due to Xamarin.
            if (scheduledBackupItemsViewModel == null) throw new ArgumentNullException(nameof(scheduledBackupItemsViewModel), "[NullGuard] scheduledBackupItemsViewModel is null.");

            AddHeaderView();

            AddFooterView();

            AddTableView(scheduledBackupItemsViewModel);

            // An indeterminate spinner centered on this view, in both X and Y.
            _loadingIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Identifier = nameof(_loadingIndicator)
            };

            AddSubview(_loadingIndicator);
            AddConstraints(
                NSLayoutConstraint.Create(_loadingIndicator,
                    NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingIndicator,
                    NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterY, 1, 0));
            _loadingIndicator.StartAnimation(this);
        }

        /// <summary>
        /// Shows or updates a 36-point banner under the header. The table's top is detached from
        /// the header, and the banner is placed with its top on the header's bottom and its bottom
        /// on the table's top. The table therefore starts 36 points lower and loses that much
        /// height. Calling this again reuses the same banner and only swaps its message and
        /// constraints.
        /// </summary>
        public override void AddErrorBanner(string errorMessage)
        {
            // [NullGuard]
            if (errorMessage == null) throw new ArgumentNullException(nameof(errorMessage), "[NullGuard] errorMessage is null.");

            // Detached so that the header-to-table link and the banner do not both fix the table's
            // top.
            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }
            if (_errorBannerViewConstraints != null)
            {
                RemoveConstraints(_errorBannerViewConstraints);
            }
            if (_errorBannerView == null)
            {   // Create only if needed
                _errorBannerView = new();
                AddSubview(_errorBannerView);
            }
            _errorBannerView.ErrorMessage = errorMessage;
            // This layout needs _headerViewContainer and _tableScrollView, so it depends on
            // LoadSubviews having run.
            _errorBannerViewConstraints = new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _headerViewContainer, NSLayoutAttribute.Bottom,
                    1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading,
                    1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing,
                    1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    1, 36),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.Top,
                    1, 0)
            };
            AddConstraints(_errorBannerViewConstraints);
        }

        /// <summary>
        /// Returns the table to its place directly below the header. The top constraint is removed
        /// first so it is not added twice. When a banner has been placed, its constraints are
        /// removed and the banner is disposed. Finally the table's top is tied to the header again.
        /// </summary>
        public override void RemoveErrorBanner()
        {
            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }
            if (_errorBannerViewConstraints != null)
            {   // Only when showing
                RemoveConstraints(_errorBannerViewConstraints);
                _errorBannerView?.RemoveFromSuperview();
                _errorBannerView?.Dispose();
                _errorBannerView = null;
            }
            AddConstraint(_tableScrollViewTopConstraint);
        }

        /// <summary>
        /// Enables the retry button only when the caller says failed items can be retried.
        /// </summary>
        public override void RefreshButtons(bool retryFailedEnabled)
        {
            _retryFailedButton.Enabled = retryFailedEnabled;
            NeedsDisplay = true;
        }

        /// <summary>
        /// The active mode's button gets the Secondary4 background and the other gets the plain
        /// Background colour. Any mode other than DrillDown is shown as the flat list.
        /// </summary>
        public override void RefreshDrillDownMode(BackupItemsDisplayMode newMode)
        {
            if (newMode == BackupItemsDisplayMode.DrillDown)
            {
                _flatListButton.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Background, 0xff));
                _drilldownButton.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Secondary4, 0xff));
            }
            else
            {
                _flatListButton.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Secondary4, 0xff));
                _drilldownButton.SetBackgroundColor(UIExtensions.GetNSColor(Theme.Colors.Background, 0xff));
            }
            NeedsDisplay = true;
        }

        /// <summary>
        /// Clears the breadcrumb and rebuilds it as grandparents, parent, selected. For example, if
        /// selected folder C has parent B, and B's Parents are Root and A, the result is a menu
        /// with Root and A, a caret, a clickable B, a caret and a bold C. With a null selectedNode,
        /// all three builders return early and the breadcrumb stays empty.
        /// </summary>
        public override void RefreshNavigation([CanBeNull] AutoSaveFolderNode selectedNode, ICommand navigationCommand)
        {
            // [NullGuard] navigationCommand
            if (navigationCommand == null) throw new ArgumentNullException(nameof(navigationCommand), "[NullGuard] navigationCommand is null.");

            // Clears the whole stack, including pieces added by the header constraints. Each
            // builder still detaches and disposes the view it owns before making a new one.
            _drilldownNavigationStackView.RemoveAllSubviews();
            RefreshOverflowNavigation(selectedNode?.Parent?.Parents, navigationCommand);
            RefreshParentNavigation(selectedNode?.Parent, navigationCommand);
            RefreshSelectedNode(selectedNode);
        }

        /// <summary>
        /// Updates the spinner first. While the view model is loading or has no display nodes, the
        /// table keeps whatever it showed before.
        /// </summary>
        public override void RefreshTable(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            // [NullGuard] All public methods should have this due to Xamarin.
            if (scheduledBackupItemsViewModel == null) throw new ArgumentNullException(nameof(scheduledBackupItemsViewModel), "[NullGuard] scheduledBackupItemsViewModel is null.");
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
                // Runs on the early return and on exceptions too, so the view is always marked for
                // redraw.
                NeedsDisplay = true;
            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// When disposing, the held subviews are disposed. The fields are set to null in both
        /// cases, so the click observables return null afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadingIndicator?.Dispose();
                _headerViewContainer?.Dispose();
                _drilldownNavigationStackView?.Dispose();
                _breadcrumbOverflowButton?.Dispose();
                _breadcrumbRightCaret?.Dispose();
                _parentNavStackView?.Dispose();
                _parentNavRightCaret?.Dispose();
                _selectedFolderStackView?.Dispose();
                _drilldownButton?.Dispose();
                _tableScrollView?.Dispose();
                _tableView?.Dispose();
                _footerViewContainer?.Dispose();
                _footerViewTopBorder?.Dispose();
                _retryFailedButton?.Dispose();
            }
            _loadingIndicator = null;
            _headerViewContainer = null;
            _drilldownNavigationStackView = null;
            _breadcrumbOverflowButton = null;
            _breadcrumbRightCaret = null;
            _parentNavStackView = null;
            _parentNavRightCaret = null;
            _selectedFolderStackView = null;
            _drilldownButton = null;
            _tableScrollView = null;
            _tableView = null;
            _footerViewContainer = null;
            _footerViewTopBorder = null;
            _retryFailedButton = null;
            base.Dispose(disposing);
        }

        #endregion Protected Methods
    }
}
