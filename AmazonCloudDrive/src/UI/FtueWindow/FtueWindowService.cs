/*
 * Shows and closes the first-run window. The first InternalShow builds the view model from the
 * supplied factory, along with its view controller and a themed 1000 by 700 window, then registers
 * close observers and records open metrics. Later calls reuse that window and only bring it to the
 * front. When the window closes, OnWindowCloseHandler finishes the flow if the user was on the
 * Upsell page, removes both notification observers and hands off to the base handler.
 */
using System;
using System.Threading.Tasks;

using AppKit;
using Foundation;
using CoreFoundation;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using Amazon.CloudDrive.Resources;

using NullGuard;

using Serilog.Events;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public class FtueWindowService : AsyncWindowServiceBase<FtueWindowSource, FtueWindowViewModel>, IFtueWindowService
    {
        public static readonly float FtueWindowWidth = 1000;
        public static readonly float FtueWindowHeight = 700;

        /// <summary>
        /// Builds a view model for the launch source given to InternalShow; called only when no
        /// window exists yet.
        /// </summary>
        [AllowNull] private Func<FtueWindowSource, FtueWindowViewModel> _vmFactory;

        /// <summary>
        /// Tokens returned by NSNotificationCenter, kept so OnWindowCloseHandler can unregister
        /// both observers.
        /// </summary>
        [AllowNull] private NSObject _windowCloseToken;
        [AllowNull] private NSObject _viewCloseToken;
        /// <summary>
        /// Notification name posted by the upsell info view; receiving it closes this window.
        /// </summary>
        private readonly NSString _closeNotificationName;
        private readonly IEventService _eventService;

        /// <exception cref="ArgumentNullException"></exception>
        public FtueWindowService([AllowNull] IEventService eventService, [AllowNull] IDialogService dialogService, [AllowNull] Func<FtueWindowSource, FtueWindowViewModel> vmFactory)
            : base(dialogService, eventService)
        {
            // All three dependencies are required, and eventService is also passed to the base.
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (vmFactory == null) throw new ArgumentNullException(nameof(vmFactory));

            _vmFactory = vmFactory;
            _eventService = eventService;
            _closeNotificationName = UpsellWindow.UpsellInfoView.UpsellInfoViewCloseNotification;
        }

        protected override string EventTag => "FTUE";

        protected override void InternalShow(FtueWindowSource mode)
        {
            // Everything is built only when none of the three pieces exists; otherwise an already
            // shown window is just brought forward below.
            if (WindowController == null && ViewController == null && ViewModel == null)
            {
                ViewModel = _vmFactory(mode);
                ViewController = new FtueViewController(ViewModel);
                WindowController = new DriveThemedWindowController
                {
                    Title = Strings.clouddrive_desktop_ftuewindow_title,
                    TitleColor = UIExtensions.PrimaryTextColor,
                    BackgroundColor = Theme.Colors.Secondary5.GetNSColor(),
                    ContentViewController = ViewController,
                    WindowStyle = NSWindowStyle.Titled | NSWindowStyle.Closable,
                    WindowFrame = new CoreGraphics.CGRect(0, 0, FtueWindowWidth, FtueWindowHeight)
                };
                WindowController.Window.Center();

                // WillClose is filtered to this window only. The upsell notification has no sender
                // filter, so a post from any object closes the window.
                _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
                _viewCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(_closeNotificationName, notify =>
                {
                    Close();
                });

                App.AddHealthMetric(HealthMetrics.WindowOpened.Ftue, 1, null, LogEventLevel.Information);
                // The second metric is pivoted by the launch source, so window opens can be broken
                // down by how the FTUE was started.
                App.AddHealthMetricWithPivot(HealthMetrics.Ftue.WindowOpen, mode, 1, null, LogEventLevel.Information);
            }

            // Move window makeKeyAndOrderFront as an async call to prevent blocking
            // after uninstalling the app.  Somehow, it causes the signal to wait on it which can lead to it
            // terminating the parent if it waits long enough
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                // Makes the window key and orders it in front even when the app is not the active
                // one.
                WindowController.Window.MakeKeyAndOrderFront(null);
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            });
        }

        protected override void InternalClose()
        {
            // Closing the controller's window raises WillClose, which leads to
            // OnWindowCloseHandler.
            WindowController?.Close();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            // This call is needed because currently, upsell is the last page in the FTUE Flow which can be closed
            // by clicking on the red cross and does not go through the IsAction toggling flow.
            if (ViewModel.State.Page == FtuePage.Upsell)
            {
                // Completion runs on the thread pool and is not awaited, so closing does not wait
                // for it; its faults go to ObserveFaults.
                Task.Run(new Func<Task>(ViewModel.OnFtueCompleted)).ObserveFaults();
            }

            // Unregister both observers so neither fires again for this closed window.
            if (_windowCloseToken != null) NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            if (_viewCloseToken != null) NSNotificationCenter.DefaultCenter.RemoveObserver(_viewCloseToken);
            notification?.Dispose();
            base.OnWindowCloseHandler(notification);
        }

    }
}
