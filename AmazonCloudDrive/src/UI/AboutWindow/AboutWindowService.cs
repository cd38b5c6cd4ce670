/*
 * Shows the About window as a sheet on the main drive window and tears it down on close. The first
 * show builds the view model, the view controller and a title-less, transparent window, registers
 * for that window's will-close notification and begins the sheet. Later shows reuse those objects
 * and only bring the window forward. On close the handler flags the view controller, removes the
 * observer, ends the sheet and then passes control to the base class.
 */
using System;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    public class AboutWindowService : WindowServiceBase<AboutViewModel>, IAboutWindowService
    { 
        private readonly IAppInfo _appInfo;
        private NSObject _windowCloseToken;
        private readonly IDriveWindowController _driveWindowController;

        public AboutWindowService(
            IAppInfo appInfo,
            IEventService eventService,
            IDriveWindowController driveWindowController,
            IDialogService dialogService
         ) : base(dialogService, eventService)
        {
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (driveWindowController == null) throw new ArgumentNullException(nameof(driveWindowController));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));

            _appInfo = appInfo;
            _driveWindowController = driveWindowController;
        }

        protected override string EventTag => "About";

        protected override void InternalShow()
        {
            // The three objects are built together, so they are either all null or all set. A
            // repeated show skips creation and only records the metric and brings the window
            // forward.
            if (WindowController == null && ViewController == null && ViewModel == null)
            {
                ViewModel = new AboutViewModel()
                {
                    AppInfo = _appInfo
                };
                ViewController = new AboutViewController(ViewModel);
                WindowController = new NSWindowController()
                {
                    Window = new NSWindow()
                    {
                        TitleVisibility = NSWindowTitleVisibility.Hidden,
                        TitlebarAppearsTransparent = true,
                        ContentView = ViewController.View,
                        BackgroundColor = NSColor.Clear,
                        MovableByWindowBackground = true,
                        StyleMask = NSWindowStyle.FullSizeContentView
                    }
                };
                // Sized to 504 by 410, then centered on screen before it is attached as a sheet.
                WindowController.Window.SetFrame(new CGRect(0f, 0f, 504f, 410f), true);
                WindowController.Window.Center();
                // The returned token is the only handle for removing this observer in
                // OnWindowCloseHandler. Passing the window as the sender limits the observer to
                // this window's close.
                _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);

                _driveWindowController.BeginSheet(WindowController.Window);
            }
            
            App.AddHealthMetric(HealthMetrics.WindowOpened.About, 1);
            // Queued on the main queue, so the window is brought to front and made key after the
            // current work on the main thread finishes.
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            });
        }

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            var viewController = ViewController as AboutViewController;
            if (viewController != null)
                viewController.ViewClosing = true;

            notification?.Dispose();
            if (WindowController?.Window != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            }

            // End attaching as sheet
            var window = WindowController?.Window;
            // Ends the sheet only when the window still has a sheet parent.
            window?.SheetParent?.EndSheet(window);

            base.OnWindowCloseHandler(notification);
        }
    }
}
