/*
 * Opens the selective-sync window as a sheet and tears it down when it closes. Show moves to the
 * main thread, where InternalShow builds the controller and window only if none exists. It then
 * starts the view model's Refresh with a fresh cancellation token, attaches the sheet to the main
 * window or the preferences window depending on the source, and records metrics. The WillClose
 * observer does the teardown: it ends the sheet, cancels the refresh and releases the controller
 * and window so that a later Show can build them again.
 */
using AppKit;
using Foundation;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    public class SelectiveSyncWindowService: WindowServiceBase<SelectiveSyncWindowViewModel>, ISelectiveSyncWindowService
    {
        /// <summary>
        /// Cancels the Refresh started for the current window; it is replaced for each new window
        /// and cancelled from the close handler.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly IPreferenceWindowController _preferenceWindowController;
        private NSObject _windowCloseToken;

        public SelectiveSyncWindowService(IPreferenceWindowController preferenceWindowController, IDialogService dialogService, IEventService eventService) : base(dialogService, eventService)
        {
            if (preferenceWindowController == null)
            {
                throw new System.ArgumentNullException(nameof(preferenceWindowController));
            }

            if (dialogService == null)
            {
                throw new System.ArgumentNullException(nameof(dialogService));
            }

            if (eventService == null)
            {
                throw new System.ArgumentNullException(nameof(eventService));
            }

            _preferenceWindowController = preferenceWindowController;
        }

        protected override string EventTag => "SelectiveSync";

        public void Show(SelectiveSyncWindowViewModel selectiveSyncWindowViewModel, SelectiveSyncWindowSource source)
        {
            if (selectiveSyncWindowViewModel == null)
            {
                throw new System.ArgumentNullException(nameof(selectiveSyncWindowViewModel));
            }

            BeginInvokeOnMainThread(() =>
            {
                InternalShow(selectiveSyncWindowViewModel, source);
            });
        }

        private void InternalShow(SelectiveSyncWindowViewModel selectiveSyncWindowViewModel, SelectiveSyncWindowSource source)
        {
            // A Show while the window is open does nothing, and the view model passed in is
            // ignored, because both controllers stay non-null until OnWindowCloseHandler clears
            // them.
            if (WindowController == null && ViewController == null)
            {
                _cts?.Dispose();
                _cts = new CancellationTokenSource();
                ViewModel = selectiveSyncWindowViewModel;
                ViewController = new SelectiveSyncViewController(ViewModel);
                WindowController = new NSWindowController
                {
                    Window = new NSWindow
                    {
                        ContentView = ViewController.View,
                        StyleMask = NSWindowStyle.Closable | NSWindowStyle.Titled,
                        PreventsApplicationTerminationWhenModal = false,
                        Title = Resources.Strings.clouddrive_desktop_selectivesyncwindow_title
                    }
                };
                // Refresh runs on the thread pool so loading does not block the main thread; the
                // view observes IsLoading and collection changes to update. It starts once the
                // view is loaded, so the view's IsLoading subscription sees its end.
                Task.Run(() => selectiveSyncWindowViewModel.Refresh(source, _cts.Token));

                WindowController.Window.SetFrame(new CoreGraphics.CGRect(0, 0, 600, 300), true);
                // The token is kept so the handler can remove exactly this observer; passing the
                // window limits the notification to this window.
                _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);

                // For any other source the window is still created, but no sheet is attached and
                // no source-specific metric is recorded.
                switch (source)
                {
                    case SelectiveSyncWindowSource.Onboarding:
                        App.AddBusinessMetric(BusinessMetrics.OnboardingScreenClick, 1, OnboardingMetricsEventTag.SyncSettings.ToString());
                        App.AddHealthMetric(HealthMetrics.WindowOpened.SelectiveSync, 1, "FromOnboarding");
                        NSApplication.SharedApplication.MainWindow.BeginSheet(WindowController.Window, (nint _) => { });
                        break;
                    case SelectiveSyncWindowSource.Preferences:
                        App.AddBusinessMetric(BusinessMetrics.PreferencesClick, 1, "SyncSettings");
                        App.AddHealthMetric(HealthMetrics.WindowOpened.SelectiveSync, 1, "FromPreferences");
                        _preferenceWindowController.BeginSheet(WindowController.Window);
                        break;
                }

                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag);
            }
        }

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();
            // Removing the observer first keeps this handler to one run per window.
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            EventService.Publish(new WindowCloseEvent(ViewModel?.GetHashCode()));
            WindowController?.Window?.SheetParent?.EndSheet(WindowController?.Window);
            // Cancel runs on the thread pool, so any token callbacks registered by Refresh do not
            // execute inside this main-thread notification.
            Task.Run(() => _cts?.Cancel());
            ViewController?.Dispose();
            // Clearing both controllers re-arms the guard in InternalShow for the next Show.
            ViewController = null;
            WindowController?.Window?.Dispose();
            WindowController?.Dispose();
            WindowController = null;;
        }

        protected override void InternalShow()
        {
        }

        public SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel
        {
            get
            {
                return ViewModel;
            }
        }

        public override bool IsOpen => false;
    }
}
