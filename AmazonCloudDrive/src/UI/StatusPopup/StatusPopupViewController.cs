/*
 * Builds the status popup's AppKit view tree in code around one StatusPopupViewModel. The
 * constructor stores the view model and calls Initialize. Initialize makes a vertical stack the
 * root View, fills it through AddSubViews, then names the subviews in SetIdentifiers. The layout
 * stacks a 50-point header, a content area holding the stats table and a notifications section,
 * and a 65-point quota footer, all 450 points wide. Dispose tears the tree down and clears every
 * view field.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public class StatusPopupViewController : NSViewController
    {
        /// <summary>
        /// Passed to the header, stats table, notifications view and footer. Dispose here does not
        /// dispose it.
        /// </summary>
        private readonly StatusPopupViewModel _statusPopupViewModel;

        private StatusPopupHeaderView _headerView;
        private NSStackView _statusPopupContentView;
        private StatsTableView _statsTableView;
        private NSView _notificationsHeaderView;
        private NSTextField _notificationsHeaderText;
        private NotificationsView _notificationsView;
        private QuotaUsageView _footerView;

        public StatusPopupViewController(StatusPopupViewModel statusPopupViewModel)
        {
            _statusPopupViewModel = statusPopupViewModel ?? throw new ArgumentNullException(nameof(statusPopupViewModel));
            Initialize();
        }

        private void Initialize()
        {
            // Zero spacing makes header, content and footer touch. Their sizes come from the
            // constraints added in AddSubViews.
            View = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 0,
                Identifier = nameof(StatusPopupViewController),
            };

            AddSubViews();
            // Must follow AddSubViews, because it writes through fields that AddSubViews assigns.
            // Called earlier, it would throw NullReferenceException.
            SetIdentifiers();
        }

        private void AddSubViews()
        {
            // The header and footer take app status and account info from the same view model that
            // the stats and notifications views receive whole.
            _headerView = new StatusPopupHeaderView(_statusPopupViewModel.AppStatus, _statusPopupViewModel.AccountInfo);

            // The content stack is forced to the Aqua appearance and has zero insets, so its
            // children sit flush until constraints add margins.
            _statusPopupContentView = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 0,
                Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua),
                EdgeInsets = new NSEdgeInsets(0, 0, 0, 0),
            };

            _statsTableView = new StatsTableView(_statusPopupViewModel);

            _notificationsHeaderText = new NSTextField()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = Theme.Colors.Secondary1.GetNSColor(),
                Font = NSFont.BoldSystemFontOfSize(13),
                StringValue = Strings.clouddrive_desktop_statuspopup_notifications,
            };

            _notificationsHeaderView = new NSView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = $"_notificationsHeaderView",
            };
            _notificationsHeaderView.SetBackgroundColor(Theme.Colors.Secondary5.GetNSColor());
            _notificationsHeaderView.AddSubview(_notificationsHeaderText);
            // The header text is vertically centred and indented 20 points from the left edge of
            // its 25-point band.
            _notificationsHeaderView.AddConstraints(
                _notificationsHeaderText.CenteredVertically(_notificationsHeaderView),
                _notificationsHeaderText.SameLeadingAs(_notificationsHeaderView).Plus(20));

            _notificationsView = new NotificationsView(_statusPopupViewModel);
            _notificationsView.SetBackgroundColor(UIExtensions.BackgroundColor);

            // The stats table sits in a plain container. The stack holds the container,
            // constraints inset the container, and the table simply fills it.
            var statsTableContainer = new NSView() { TranslatesAutoresizingMaskIntoConstraints = false };
            statsTableContainer.AddSubview(_statsTableView);

            // Top gravity packs the stats container, notifications header and notifications view
            // from the top, in that order.
            _statusPopupContentView.SetViews(
                new NSView[]
                {
                    statsTableContainer,
                    _notificationsHeaderView,
                    _notificationsView,
                },
                NSStackViewGravity.Top);
            _statusPopupContentView.SetBackgroundColor(UIExtensions.BackgroundColor);

            _footerView = new QuotaUsageView(_statusPopupViewModel.AccountInfo, true);

            ((NSStackView)View).SetViews(
                new NSView[]
                {
                    _headerView,
                    _statusPopupContentView,
                    _footerView,
                },
                NSStackViewGravity.Top);

            // Constraints are added only after SetViews, so every view they relate already sits
            // inside View's hierarchy.
            statsTableContainer.AddConstraints(
                _statsTableView.FillingView(statsTableContainer));

            // Widths: the root is 450 points and the stats container runs from 22 points in to 18
            // points short of the right edge, leaving 410 points. The notifications view matches
            // that span, while its header spans the full width. Vertically, content lies between
            // the header and footer, and its bottom is pinned to the notifications view.
            View.AddConstraints(
                View.WithWidth(450),
                _headerView.WithHeight(50),
                _headerView.SameLeadingAs(View),
                _headerView.SameTrailingAs(View),
                _headerView.SameTopAs(View),
                _statusPopupContentView.Below(_headerView),
                _statusPopupContentView.SameLeadingAs(View),
                _statusPopupContentView.SameTrailingAs(View),
                _statusPopupContentView.Above(_footerView),
                statsTableContainer
                    .SameLeadingAs(_statusPopupContentView)
                    .Plus(22),
                statsTableContainer
                    .SameTrailingAs(_statusPopupContentView)
                    .Plus(-18),
                _statusPopupContentView.SameBottomAs(_notificationsView),
                _notificationsHeaderView.WithHeight(25),
                _notificationsHeaderView.SameLeadingAs(_statusPopupContentView),
                _notificationsHeaderView.SameTrailingAs(_statusPopupContentView),
                _notificationsView.SameLeadingAs(statsTableContainer),
                _notificationsView.SameTrailingAs(statsTableContainer),
                _footerView.WithHeight(65),
                _footerView.SameLeadingAs(View),
                _footerView.SameTrailingAs(View),
                _footerView.SameBottomAs(View));
        }

        /// <summary>
        /// Names follow the nesting of the tree, with children of the content area prefixed
        /// StatusPopup_ContentView.
        /// </summary>
        private void SetIdentifiers()
        {
            _headerView.Identifier = "StatusPopup_HeaderView";
            _statusPopupContentView.Identifier = "StatusPopup_ContentView";
            _statsTableView.Identifier = "StatusPopup_ContentView_StatsTableView";
            _notificationsView.Identifier = "StatusPopup_ContentView_NotificationsView";
            _notificationsHeaderView.Identifier = "StatusPopup_ContentView_NotificationsHeaderView";
            _notificationsHeaderText.Identifier = "StatusPopup_ContentView_NotificationsHeaderView_Text";
            _footerView.Identifier = "StatusPopup_FooterView";
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Superview is null while the view is not yet hosted, and then nothing is coloured.
            // Otherwise the host view takes the same background colour as the content.
            var parentView = View.Superview;
            if (parentView == null)
            {
                return;
            }

            parentView.SetBackgroundColor(UIExtensions.BackgroundColor);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subviews are detached from the root before each child is disposed. The content
                // stack is emptied before its own disposal.
                View?.RemoveAllSubviews();
                _headerView?.Dispose();
                _statsTableView?.Dispose();
                _notificationsHeaderView?.Dispose();
                _notificationsHeaderText?.Dispose();
                _notificationsView?.Dispose();
                _statusPopupContentView?.RemoveAllSubviews();
                _statusPopupContentView?.Dispose();
                _footerView?.Dispose();
            }

            // Fields are cleared whether or not disposing is true, so later calls see null and the
            // null-conditional calls above skip them.
            _headerView = null;
            _statusPopupContentView = null;
            _statsTableView = null;
            _footerView = null;
            _notificationsHeaderView = null;
            _notificationsHeaderText = null;
            _notificationsView = null;

            base.Dispose(disposing);
        }
    }
}
