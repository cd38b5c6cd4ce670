/*
 * Fills a status popup section with either a placeholder label or a scrolling notifications table,
 * depending on whether the view model's notification collection is empty. Each CollectionChanged
 * event is moved to the main thread and checks the count again, and the same check runs once at
 * construction. ShowNotifications and HideNotifications each remove the other state's constraints
 * and subview before adding their own, so only one of the two is attached at a time. While the
 * table is shown, the scroll view's height follows the table's content height, capped at 156
 * points.
 */
using AppKit;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Helpers;
using CoreGraphics;
using System;
using System.Collections.Specialized;
using JetBrains.Annotations;
using NullGuard;
using ReactiveUI;
using System.Reactive.Linq;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class NotificationsView : NSView
    {
        /// <summary>
        /// Starting constant of the scroll view's height constraint; ReevaluateHeightConstraint
        /// replaces it right after the constraint is added.
        /// </summary>
        public const float TextNotificationRowHeight = 50;
        private const float MarginHeight = 2;

        private const float HeightOfTextNotification = 52;

        /// <summary>
        /// Height cap for the table: 3 × 52 = 156 points, so taller content scrolls inside the
        /// scroll view instead of growing this view.
        /// </summary>
        private const float MaxHeightWithoutThisDayNotification = HeightOfTextNotification * 3;

        private readonly StatusPopupViewModel _statusPopupViewModel;

        /// <summary>
        /// Disposed in Dispose so that no ToggleViews call arrives after teardown.
        /// </summary>
        private IDisposable _collectionChangedSubscription;
        private NSTextField _noNewNotificationsView;
        private NSLayoutConstraint[] _noNewNotificationsViewConstraints;
        /// <summary>
        /// Assigned only when the table constraint array is built, and then updated in place by
        /// ReevaluateHeightConstraint.
        /// </summary>
        private NSLayoutConstraint _notificationViewHeightConstraint;
        private NotificationsTableView _notificationsTableView;
        private NSScrollView _notificationsScrollView;
        private NSLayoutConstraint[] _notificationsTableViewConstraints;

        public NotificationsView([AllowNull] StatusPopupViewModel statusPopupViewModel)
        {
            _statusPopupViewModel = statusPopupViewModel ?? throw new ArgumentNullException(nameof(statusPopupViewModel));

            Initialize();
        }

        private void Initialize()
        {
            this.SetBackgroundColor(UIExtensions.BackgroundColor);

            TranslatesAutoresizingMaskIntoConstraints = false;

            // Change events are observed on the main thread because ToggleViews adds and removes
            // AppKit subviews and constraints.
            _collectionChangedSubscription = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => _statusPopupViewModel.Notifications.CollectionChanged += h,
                    h => _statusPopupViewModel.Notifications.CollectionChanged -= h
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ToggleViews(_statusPopupViewModel.Notifications)
                );

            // Runs once right away so the initial state matches the collection before any change
            // event fires.
            ToggleViews(_statusPopupViewModel.Notifications);
        }

        private void ToggleViews(SortedObservableCollection<INotification> notifications)
        {
            if (notifications.Count > 0)
            {
                ShowNotifications(notifications);
            }
            else
            {
                HideNotifications();
            }
        }

        /// <summary>
        /// Removes the table constraints before detaching the scroll view. It then disposes and
        /// clears the table and scroll view, so the next ShowNotifications builds new ones.
        /// </summary>
        private void HideNotifications()
        {
            if (_notificationsTableViewConstraints != null)
            {
                RemoveConstraints(_notificationsTableViewConstraints);
            }

            _notificationsScrollView?.RemoveFromSuperview();
            _notificationsTableView?.Dispose();
            _notificationsScrollView?.Dispose();

            _notificationsTableView = null;
            _notificationsScrollView = null;
            _notificationsTableViewConstraints = null;

            // The label and its constraints are created only when missing. ShowNotifications
            // disposes and clears them, so a new label is built after each switch from shown to
            // hidden.
            _noNewNotificationsView = _noNewNotificationsView ?? new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.LightFontColor,
                Font = NSFont.SystemFontOfSize(12),
                Identifier = nameof(_noNewNotificationsView),
                StringValue = Strings.clouddrive_desktop_statuspopup_nonotifications
            };

            AddSubview(_noNewNotificationsView);

            // Top 17 and bottom -17 tie this view's height to the label's height plus 34 points;
            // the label is also pinned 20 points from the leading edge.
            _noNewNotificationsViewConstraints = _noNewNotificationsViewConstraints ?? new[]
            {
                NSLayoutConstraint.Create(_noNewNotificationsView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 17),
                NSLayoutConstraint.Create(_noNewNotificationsView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 20),
                NSLayoutConstraint.Create(_noNewNotificationsView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, -17),
            };

            AddConstraints(_noNewNotificationsViewConstraints);

            LayoutSubtreeIfNeeded();
        }

        /// <summary>
        /// Mirrors HideNotifications: it drops the placeholder, then reuses or creates the table
        /// and scroll view, reloads the data and recomputes the height. Further calls while the
        /// collection stays non-empty keep the existing views and constraints and change only the
        /// data and height.
        /// </summary>
        private void ShowNotifications(SortedObservableCollection<INotification> notifications)
        {
            if (_noNewNotificationsViewConstraints != null)
            {
                RemoveConstraints(_noNewNotificationsViewConstraints);
            }

            _noNewNotificationsView?.RemoveFromSuperview();
            _noNewNotificationsView?.Dispose();

            _noNewNotificationsView = null;
            _noNewNotificationsViewConstraints = null;

            _notificationsTableView = _notificationsTableView ?? new NotificationsTableView(_statusPopupViewModel);
            _notificationsScrollView = _notificationsScrollView ?? new NSScrollView
            {
                DocumentView = _notificationsTableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = false,
                HasVerticalScroller = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                VerticalScrollElasticity = NSScrollElasticity.None,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                BorderType = NSBorderType.NoBorder,
                Identifier = nameof(_notificationsScrollView)
            };

            AddSubview(_notificationsScrollView);

            // Reload and the layout pass both run before ReevaluateHeightConstraint reads the
            // table's intrinsic height.
            _notificationsTableView.Reload(notifications);

            LayoutSubtreeIfNeeded();

            // The scroll view is pinned to all four edges and also given a fixed height, so this
            // view's height equals that constraint's constant.
            _notificationsTableViewConstraints = _notificationsTableViewConstraints ?? new[]
            {
                NSLayoutConstraint.Create(_notificationsScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_notificationsScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_notificationsScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_notificationsScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),

                _notificationViewHeightConstraint = NSLayoutConstraint.Create(_notificationsScrollView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, TextNotificationRowHeight),
            };

            AddConstraints(_notificationsTableViewConstraints);

            ReevaluateHeightConstraint();
        }

        /// <summary>
        /// Caps the scroll view height at 156 points. An intrinsic height of 100 gives 100, and 300
        /// gives 156. A height of 1 or less keeps 156.
        /// </summary>
        private void ReevaluateHeightConstraint()
        {
            var newConstant = MaxHeightWithoutThisDayNotification;
            if (_notificationsTableView.IntrinsicContentSize.Height > 1)
            {
                newConstant = (float)Math.Min(newConstant, _notificationsTableView.IntrinsicContentSize.Height);
            }
            _notificationViewHeightConstraint.Constant = newConstant;
        }

        /// <summary>
        /// The subscription is disposed before the views so no further change event reaches
        /// ToggleViews; the constraint arrays are only cleared, not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _collectionChangedSubscription?.Dispose();
                _noNewNotificationsView?.Dispose();
                _notificationsTableView?.Dispose();
                _notificationsScrollView?.Dispose();
            }

            _collectionChangedSubscription = null;

            _noNewNotificationsView = null;
            _noNewNotificationsViewConstraints = null;

            _notificationsTableView = null;
            _notificationsScrollView = null;
            _notificationsTableViewConstraints = null;

            base.Dispose(disposing);
        }
    }
}
