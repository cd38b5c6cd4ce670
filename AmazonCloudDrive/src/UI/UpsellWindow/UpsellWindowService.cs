/*
 * Shows the upsell modal as a borderless, app-modal NSPanel and tears it down when the panel
 * closes. ShowDialog serializes calls with a lock and hands off to the inherited Show, while
 * InternalShow builds a new UpsellModalController and panel each time unless one is already
 * visible. InternalShow registers a WillClose observer before entering the modal loop.
 * OnWindowCloseHandler stops that loop, drops the controller and removes the observer. The view
 * model is resolved through LateBound at each show.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.DriveWindow;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    public sealed class UpsellWindowService
        : AsyncWindowServiceBase<UpsellType, UpsellWindowViewModel>, IUpsellWindowService
    {
        private readonly LateBound<UpsellWindowViewModel> _viewModel;
        private readonly object _windowLock;
        /// <summary>
        /// Token returned by AddObserver, kept so the WillClose observer can be removed when the
        /// panel closes.
        /// </summary>
        private NSObject _windowCloseToken;

        public UpsellWindowService([NotNull] IEventService eventService, [NotNull] IDialogService dialogService, [NotNull] LateBound<UpsellWindowViewModel> viewModel)
            : base(dialogService, eventService)
        {
            if(eventService == null) throw new ArgumentNullException(nameof(eventService));
            if(dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if(viewModel == null) throw new ArgumentNullException(nameof(viewModel));

            _windowLock = new object();
            _viewModel = viewModel;
        }

        protected override string EventTag => "UpsellWindow";

        /// <summary>
        /// Calls to Show are serialized by _windowLock. The returned task is already complete and
        /// does not track the dialog's lifetime.
        /// </summary>
        public Task ShowDialog(UpsellType param)
        {
            lock (_windowLock)
            {
                Show(param);
                return Task.CompletedTask;
            }
        }

        protected override void InternalShow(UpsellType param)
        {
            try
            {
                // A request that arrives while the panel is on screen is ignored, so a second
                // modal is never stacked on the first.
                if (WindowController?.Window != null && WindowController.Window.IsVisible)
                {
                    return;
                }

                // When the app is inactive or has no main window, a drive window is requested
                // first, on the Backup screen, with launch source FromUpsellModal and the All
                // transfer filter.
                if (!NSApplication.SharedApplication.Active || NSApplication.SharedApplication.MainWindow == null)
                {
                    App.EventService.Publish(new ShowDriveWindowIntent(Screen.Backup, DriveWindowLaunchSource.FromUpsellModal, TransferItemFilter.All, 0));
                }

                // Invoke resolves the view model when the panel is shown, and a fresh controller
                // and panel are built for every show.
                ViewController = new UpsellModalController(_viewModel.Invoke());
                WindowController = new NSWindowController
                {
                    Window = new NSPanel
                    {
                        ContentView = ViewController.View,
                        StyleMask = NSWindowStyle.Borderless,
                        BackgroundColor = NSColor.Clear,
                        HasShadow = true,
                        IsMovable = false
                    }
                };

                // Sets the modal to 650 by 433 points, and the controller's view fills it. The
                // 10-point corner radius on the content layer goes together with the clear panel
                // background.
                WindowController.Window.SetContentSize(new CGSize(650, 433));
                WindowController.Window.ContentView.WantsLayer = true;
                WindowController.Window.ContentView.Layer.CornerRadius = 10;
                // The observer must be registered before RunModalForWindow, which blocks this call
                // until the close handler calls StopModal.
                _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
                NSApplication.SharedApplication.RunModalForWindow(WindowController.Window);
                // RunModalForWindow returns only after the modal loop stops, so this metric is
                // recorded once the panel has closed.
                App.AddHealthMetric(HealthMetrics.WindowOpened.UpsellWindow,
                            1,
                            null,
                            LogEventLevel.Information);
            }

            catch(Exception ex)
            {
                App.Logger.Error(ex, "Error occured while trying to load upsell modal.");
                // A bare throw rethrows the exception with its original stack after it has been
                // logged.
                throw;
            }
        }

        protected override void RecordBusinessMetrics(UpsellType param)
        {
            // Records a business metric only when this service's tag differs from the base
            // StartupTag, and uses the upsell type's name as a dimension.
            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(
                    BusinessMetrics.WindowOpened,
                    1,
                    EventTag,
                    param.ToString(),
                    null,
                    LogEventLevel.Information
                );
            }
        }

        /// <summary>
        /// Nothing is done here; teardown happens in OnWindowCloseHandler when the panel posts
        /// WillClose.
        /// </summary>
        protected override void InternalClose()
        {
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            // Ends the modal session so that RunModalForWindow in InternalShow returns.
            NSApplication.SharedApplication.StopModal();
            if(WindowController?.Window is { } window)
            {
                // A panel attached as a sheet is ordered out explicitly.
                if (window.SheetParent != null)
                {
                    window.OrderOut(null);
                }
            }
            if(ViewController != null)
            {
                ViewController = null;
            }
            notification?.Dispose();
            // Removes this show's observer so no observer is left behind when the next show adds
            // its own.
            if(_windowCloseToken != null){
                NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            }
            base.OnWindowCloseHandler(notification);
        }
    }
}
