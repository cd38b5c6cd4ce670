/*
 * Keeps at most one error window per schedule id in _errorWindows. Showing an id that already has
 * a window only brings that window to the front. For a new id, it publishes a WindowOpenEvent,
 * builds the view model through the injected factory, and hosts an ErrorViewController in a
 * themed, centered 600x400 window. It also watches that window's WillClose notification. On close,
 * OnWindowClosed removes the observer, publishes a WindowCloseEvent, disposes the content and
 * window controllers, drops the dictionary entry and records a metric. IsOpen is true while any
 * window remains, and InternalClose closes every window through that same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.Diagnostics;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.ErrorWindow
{
    public class ErrorWindowService : AsyncWindowServiceBase<string, ErrorWindowViewModel>, IBackupErrorWindowService
    {
        private readonly IDictionary<string, NSWindowController> _errorWindows;
        private readonly Func<string, ErrorWindowViewModel> _errorWindowViewModelFactory;
        private NSObject _windowCloseToken;

        public ErrorWindowService(IEventService eventService, IDialogService dialogService,
            [NotNull] Func<string, ErrorWindowViewModel> errorWindowViewModelFactory)
            : base(dialogService, eventService)
        {
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (errorWindowViewModelFactory == null)
                throw new ArgumentNullException(nameof(errorWindowViewModelFactory));
            _errorWindows = new Dictionary<string, NSWindowController>();
            _errorWindowViewModelFactory = errorWindowViewModelFactory;
        }

        protected override string EventTag => "ErrorWindow";

        protected override void InternalShow(string scheduleId)
        {
            // TryGetValue leaves controller null when the id has no open window.
            _errorWindows.TryGetValue(scheduleId, out var controller);
            if (controller == null)
            {
                // The open event and the close event both use scheduleId.GetHashCode(), so within
                // one run they carry the same id.
                EventService.Publish(new WindowOpenEvent(scheduleId.GetHashCode()));

                var errorWindowViewModel = _errorWindowViewModelFactory(scheduleId);
                var errorViewController = new ErrorViewController(errorWindowViewModel);

                controller = new DriveThemedWindowController
                {
                    Title = errorWindowViewModel.Title,
                    TitleColor = NSColor.White,
                    BackgroundColor = UIExtensions.BackgroundColor,
                    ContentViewController = errorViewController,
                    WindowStyle = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable,
                    WindowFrame = new CGRect(0, 0, 600, 400)
                };

                controller.Window.Center();

                // Each window keeps its own observer token; it is placed in this field just before
                // OnWindowClosed removes whatever token this field holds at that time.
                NSObject closeToken = null;
                // The last argument limits the observer to this window, so closing another error
                // window does not trigger this callback.
                closeToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification,
                    o =>
                    {
                        _windowCloseToken = closeToken;
                        OnWindowClosed(o, scheduleId);
                    }, controller.Window);
                _windowCloseToken = closeToken;

                _errorWindows.Add(scheduleId, controller);

                App.AddHealthMetricWithPivot(HealthMetrics.WindowOpened.ErrorWindow, Pivots.TransferMode.Backup);
            }

            // Runs for both new and existing windows. OrderFrontRegardless brings the window
            // forward even when the app is not active.
            controller.Window.OrderFrontRegardless();
            controller.Window.MakeKeyWindow();
        }

        private void OnWindowClosed(NSNotification notification, string windowId)
        {
            notification?.Dispose();

            _errorWindows.TryGetValue(windowId, out var windowController);

            // The observer is removed before the controllers are disposed, so this window raises
            // no further callbacks.
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            EventService.Publish(new WindowCloseEvent(windowId.GetHashCode()));

            if (windowController != null)
            {
                windowController.ContentViewController?.Dispose();
                windowController.Dispose();
            }

            // Removing the entry lets a later show of the same id build a fresh window.
            _errorWindows.Remove(windowId);
            
            App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1, EventTag);
        }

        /// <summary>
        /// The null check guards the read, although the constructor always assigns the dictionary.
        /// </summary>
        public override bool IsOpen => _errorWindows != null && _errorWindows.Keys.Any();

        /// <summary>
        /// ToList takes a snapshot first, because each Close posts WillClose and OnWindowClosed
        /// then removes entries from _errorWindows while the loop is still running.
        /// </summary>
        protected override void InternalClose() => _errorWindows.Values.ToList().ForEach(c => c.Close());
    }
}
