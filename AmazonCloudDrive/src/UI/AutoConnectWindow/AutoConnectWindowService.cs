/*
 * Shows the auto-connect window for a newly connected drive and closes it on request. InternalShow
 * builds the view model, view controller and themed window only when none of them exist yet,
 * passing the service's Close as the view model's close action so every button that closes the
 * prompt goes through the service. Each call, new window or reused, logs the drive's volume path,
 * records a health metric and brings the window to the front on the main queue. InternalClose
 * closes whatever window controller exists.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    [NullGuard(ValidationFlags.Arguments | ValidationFlags.Properties)]
    public class AutoConnectWindowService : AsyncWindowServiceBase<DriveDetails, AutoConnectWindowViewModel>, IAutoConnectWindowService
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IEnumerationService _enumerationService;
        private readonly Services.IEventService _eventService;
        private readonly ILogger _logger;

        protected override string EventTag => "AutoConnectWindow";

        public AutoConnectWindowService(
            IDialogService dialogService,
            ICustomerSettings customerSettings,
            IEnumerationService enumerationService,
            Services.IEventService eventService,
            ILogger logger)
            : base(dialogService, eventService)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _enumerationService = enumerationService ?? throw new ArgumentNullException(nameof(enumerationService));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A repeated call while the window is already up skips construction but still logs, counts
        /// a metric and brings the existing window forward.
        /// </summary>
        protected override void InternalShow(DriveDetails param)
        {
            if (WindowController is null && ViewController is null && ViewModel is null)
            {
                // Close is handed in as the view model's close action, so Skip, "do not ask again"
                // and Start all end by closing through this service.
                ViewModel = new AutoConnectWindowViewModel(param, _customerSettings, _enumerationService, _eventService, Close);
                ViewController = new AutoConnectViewController(ViewModel);
                WindowController = new DriveThemedWindowController
                {
                    Title = Strings.clouddrive_desktop_autoconnect_title,
                    TitleColor = NSColor.White,
                    BackgroundColor = UIExtensions.BackgroundColor,
                    ContentViewController = ViewController,
                    WindowStyle = NSWindowStyle.Titled | NSWindowStyle.Closable,
                    WindowFrame = new CGRect(0.0f, 0.0f, 540.0f, 360.0f)
                };
                WindowController.Window.Center();
                // The observer is limited to this window's WillClose notification, so closing
                // other windows does not trigger OnWindowCloseHandler.
                NSNotificationCenter.DefaultCenter.AddObserver(
                    NSWindow.WillCloseNotification,
                    OnWindowCloseHandler,
                    WindowController.Window);
            }

            _logger.Information(" External drive path: " + param.Volume);
            App.AddHealthMetric(HealthMetrics.WindowOpened.AutoConnect, 1);

            // Ordering front is queued on the main queue rather than done inline, so it runs after
            // the current call has finished.
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            });
        }

        protected override void InternalClose() => WindowController?.Close();
    }
}
