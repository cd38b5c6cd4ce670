/*
 * Opens the release notes window. The first call builds the view model, its view controller and a
 * titled, closable window together, and later calls reuse them. Each show records that the release
 * notes were seen, adds a window-opened health metric, resizes and centers the window, and brings
 * it to the front on the main queue. A will-close observer registered at creation is removed when
 * the window closes, before the base class handles the close. The injected settings, app info,
 * localization and logger are kept only to build the view model.
 */
using System;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Foundation;
using JetBrains.Annotations;
using Serilog;
using Autofac;

namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    public class ReleaseNotesWindowService : WindowServiceBase<ReleaseNotesViewModel>, IReleaseNotesWindowService
    {
        private readonly IAppInfo _appInfo;
        private readonly ILocalization _localization;
        private readonly ILogger _logger;
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private NSObject _windowCloseToken;

        public ReleaseNotesWindowService(Mutable<ICustomerSettings> customerSettings, IAppInfo appInfo,
            ILocalization localization, IDialogService dialogService, IEventService eventService, ILogger logger)
            : base(dialogService, eventService)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override string EventTag => "ReleaseNotes";

        protected override void InternalShow()
        {
            // Creation happens only when all three are unset, so the will-close observer is
            // registered once per set of created objects.
            if (WindowController == null && ViewController == null && ViewModel == null)
            {
                ViewModel = new ReleaseNotesViewModel(_customerSettings, _appInfo, _localization, _logger);
                ViewController = new ReleaseNotesViewController(ViewModel, EventService);

                WindowController = new NSWindowController
                {
                    Window = new NSWindow
                    {
                        Title = Strings.clouddrive_desktop_title,
                        ContentView = ViewController.View,
                        StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable
                    }
                };

                // The observer is scoped to this window, so other windows closing do not reach the
                // handler; the token is kept so the observer can be removed later.
                _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification,
                    OnWindowCloseHandler, WindowController.Window);
            }
            ViewModel.SaveReleaseNotesVersion();
            App.AddHealthMetric(HealthMetrics.WindowOpened.ReleaseNotes, 1);
            // The 0,0 origin is replaced by Center on the next line, so only the 370 by 382 size
            // takes effect.
            WindowController.Window.SetFrame(new CGRect(0, 0, 370, 382), true);
            WindowController.Window.Center();
            // Ordering the window to the front and making it key are deferred to a later turn of
            // the main queue, after this call returns.
            DispatchQueue.MainQueue.DispatchAsync((() =>
            {
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            }));
        }

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();
            // Removes the registration made in InternalShow before the base handler runs.
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            base.OnWindowCloseHandler(notification);
        }
    }
}
