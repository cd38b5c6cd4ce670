/*
 * Opens and closes the status popup as an NSPopover anchored to a view, and acts as that popover's
 * delegate. ShowRelativeTo creates the view model lazily, builds the controller and popover when
 * missing, shows the popover and records open metrics. Close is also reached from popoverDidClose;
 * it closes and disposes the popover, controller and view model and nulls them, so the next show
 * rebuilds them. IsOpen keeps a second show from running while open. The dialog methods are not
 * supported and throw.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.DriveWindow;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public class StatusPopupWindowService : NSObject, IStatusPopupWindowService, INSPopoverDelegate
    {
        private const string EventTag = "StatusPopup";
        /// <summary>
        /// Page names sent with the open metric. They record whether unread notifications existed
        /// when the popup opened.
        /// </summary>
        private const string UnreadNotificationStatePageName = "UnreadNotifications";
        private const string NoUnreadNotificationStatePageName = "NoUnreadNotifications";
        private readonly IEventService _eventService;
        private readonly IAppStatus _appStatus;
        private readonly Mutable<IPopupNotificationCenter> _popupNotificationCenterMutable;
        /// <summary>
        /// Invoked to create a new StatusPopupViewModel whenever the popup is shown after a Close
        /// has cleared the previous one.
        /// </summary>
        private readonly LateBound<StatusPopupViewModel> _viewModelFactory;
        private NSPopover _popover;
        private StatusPopupViewController _viewController;
        private StatusPopupViewModel _viewModel;

        public StatusPopupWindowService(
            LateBound<StatusPopupViewModel> statusPopupViewModel,
            IEventService eventService,
            IAppStatus appStatus,
            Mutable<IPopupNotificationCenter> popupNotificationCenterMutable)
        {
            _viewModelFactory = statusPopupViewModel ?? throw new ArgumentNullException(nameof(statusPopupViewModel));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _appStatus = appStatus ?? throw new ArgumentNullException(nameof(appStatus));
            _popupNotificationCenterMutable = popupNotificationCenterMutable ?? throw new ArgumentNullException(nameof(popupNotificationCenterMutable));
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// With nothing open, the null-conditional calls do nothing, but IsOpen is still reset and
        /// the close metric is still recorded.
        /// </summary>
        public void Close()
        {
            // The popover is closed first, while its controller and view model are still alive,
            // and only then are all three disposed.
            _popover?.PerformClose(this);
            IsOpen = false;
            _popover?.Dispose();
            _popover = null;
            _viewController?.Dispose();
            _viewController = null;
            _viewModel?.Dispose();
            _viewModel = null;
            App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1, EventTag);
        }

        public void Show()
        {
            throw new NotSupportedException();
        }

        public Task<DialogResult> ShowModalDialog(Func<IDialogService, Task<DialogResult>> action)
        {
            // A null action is rejected first with ArgumentNullException. Any other action gets
            // NotSupportedException.
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            throw new NotSupportedException();
        }

        public Task<bool> ShowModalDialog(Func<IDialogService, Task<bool>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            throw new NotSupportedException();
        }

        public IReadOnlyCollection<string> ShowModalDialog(Func<IDialogService, IReadOnlyCollection<string>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            throw new NotSupportedException();
        }

        public void ShowRelativeTo<T>(T view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            // A call while already open returns without rebuilding or re-showing the popover.
            if (IsOpen)
            {
                return;
            }

            IsOpen = true;
            // Read before the read event is published, so the metric reports the state the user
            // saw rather than the state after notifications are marked read.
            var hasUnreadNotifications = _appStatus.HasUnreadNotifications;
            _eventService.Publish(new PopupNotificationReadEvent());

            if (_viewModel == null)
            {
                _viewModel = _viewModelFactory.Invoke();
            }

            // Controller and popover are rebuilt together if either is missing. The transient
            // popover has this object as delegate, so its dismissal reaches DidClose.
            if (_popover == null || _viewController == null)
            {
                _viewController = new StatusPopupViewController(_viewModel);
                _popover = new NSPopover()
                {
                    ContentViewController = _viewController,
                    Behavior = NSPopoverBehavior.Transient,
                    Animates = false,
                    WeakDelegate = this,
                };
            }

            // The popover is shown only for an AppKit view. An empty rectangle makes AppKit use
            // the anchor view's bounds, with MaxYEdge as the preferred edge.
            if (view is NSView nsView)
            {
                _popover.Show(CGRect.Empty, nsView, NSRectEdge.MaxYEdge);
                var childWindow = _popover.ContentViewController.View.Window;
                // Detaches the popover's window from the window hosting the anchor view, so it is
                // no longer one of that window's child windows.
                childWindow.ParentWindow.RemoveChildWindow(childWindow);

                // Making the popup window key and activating the app brings it to the front with
                // keyboard focus even when another app is active.
                _viewController?.View?.Window?.MakeKeyAndOrderFront(this);
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                IsOpen = true;
                _eventService.Publish(new PopupNotificationReadEvent());
                App.AddHealthMetric(HealthMetrics.WindowOpened.StatusPopup);
                App.AddBusinessMetric(
                    BusinessMetrics.WindowOpened,
                    1,
                    EventTag,
                    hasUnreadNotifications ? UnreadNotificationStatePageName : NoUnreadNotificationStatePageName);
            }
        }

        [Export("popoverDidClose:")]
        private void DidClose(NSNotification notification)
        {
            Close();
        }
    }
}
