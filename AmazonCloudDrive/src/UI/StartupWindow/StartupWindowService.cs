/*
 * Shows and closes the startup splash window on the main thread. The view model, view controller
 * and borderless window are built on first show and reused afterwards. Show hops to the main
 * thread before InternalShow runs. Each show registers a will-close observer, which the close
 * handler removes before passing the notification on to the base class. FinishStartup tells the
 * view model that startup is done and closes the window half a second later, while every modal
 * dialog request is refused with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using NullGuard;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Utilities;
using static Amazon.CloudDrive.Helpers.DisposableExtensions;

namespace Amazon.CloudDrive.UI.StartupWindow
{
    [NullGuard(ValidationFlags.AllPublic)]
    public class StartupWindowService : WindowServiceBase<StartupWindowViewModel>, IStartupWindowService
    {
        private const string NotSupportedMessage = "StartupWindow does not support showing modal dialogs";
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly Mutable<ICustomerInfo> _customerInfo;
        private NSObject _windowCloseToken;

        /// <summary>
        /// Each dependency is required; a null one throws ArgumentNullException naming that
        /// parameter before any field is set.
        /// </summary>
        public StartupWindowService(IDialogService dialogService, IEventService eventService, IObservable<ICloudDriveEvent> events, Mutable<ICustomerInfo> customerInfo)
            : base(dialogService, eventService)
        {
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));

            if (eventService == null)
                throw new ArgumentNullException(nameof(eventService));

            if (events == null)
                throw new ArgumentNullException(nameof(events));

            if (customerInfo == null)
                throw new ArgumentNullException(nameof(customerInfo));

            _events = events;
            _customerInfo = customerInfo;
        }

        protected override string EventTag => StartupTag;

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        public override void Show()
        {
            // Show can be called from any thread, because the AppKit window work in InternalShow
            // is queued onto the main thread.
            BeginInvokeOnMainThread(InternalShow);
        }

        protected override void InternalShow()
        {
            // The null-coalescing assignments keep the same view model, controller and window
            // across repeated shows, so anything built on the first show survives later ones.
            ViewModel = ViewModel ?? new StartupWindowViewModel(_events, _customerInfo);
            ViewController = ViewController ?? new StartupWindowViewController(ViewModel);
            WindowController = WindowController ?? new NSWindowController
            {
                Window = new NSWindow
                {
                    TitleVisibility = NSWindowTitleVisibility.Hidden,
                    TitlebarAppearsTransparent = true,
                    ContentView = ViewController.View,
                    BackgroundColor = NSColor.Clear,
                    MovableByWindowBackground = true,
                    StyleMask = NSWindowStyle.FullSizeContentView
                }
            };
            // On every show the window is resized to 640 by 360 points and centered, then made key
            // and ordered to the front even when the app is not active.
            WindowController.Window.SetFrame(new CGRect(0, 0, 640, 360), true);
            WindowController.Window.Center();
            WindowController.Window.MakeKeyAndOrderFront(null);
            WindowController.Window.OrderFrontRegardless();
            // The token is kept so the close handler can unregister this exact observer; passing
            // the window as the sender limits it to this window's close.
            _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(
                NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);

            base.OnWindowCloseHandler(notification);
        }

        public override Task<bool> ShowModalDialog(Func<IDialogService, Task<bool>> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // A null action still gets ArgumentNullException first; any non-null action gets
            // NotSupportedException and is never invoked.
            throw new NotSupportedException(NotSupportedMessage);
        }

        public override IReadOnlyCollection<string> ShowModalDialog(Func<IDialogService, IReadOnlyCollection<string>> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            throw new NotSupportedException(NotSupportedMessage);
        }

        public override Task<DialogResult> ShowModalDialog(Func<IDialogService, Task<DialogResult>> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            throw new NotSupportedException(NotSupportedMessage);
        }

        /// <summary>
        /// Does nothing unless the window is open, so a call after the window has closed returns at
        /// once.
        /// </summary>
        public async Task FinishStartup()
        {
            if (!IsOpen)
            {
                return;
            }

            ViewModel.FinishStartup();

            // Close runs in a continuation after a 500 ms delay, which leaves the view model's
            // finished state on screen for half a second; the returned task completes only after
            // Close has returned.
            await Task.Delay(TimeSpan.FromMilliseconds(500)).ContinueWith(_ =>
            {
                Close();
            });
        }
    }
}
