/*
 * Shows the onboarding window and reports, through a task, whether onboarding finished. ShowAsync
 * sets up a new completion source and then shows the window. The window, its controller and the
 * view model are built from the "Onboarding" storyboard only when none of them exist yet. A close
 * observer scoped to that window resolves the task with true only if the view model reached the
 * Completed state. The same handler then removes the observer, drops the controller and runs the
 * view model's exit command.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.OnboardingWindow.Controllers;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public class OnboardingWindowService : WindowServiceBase<OnboardingViewModel>, IOnboardingWindowService
    {
        /// <summary>
        /// Factory invoked each time a new window is built, so each build gets its own view model.
        /// </summary>
        private readonly LateBound<OnboardingViewModel> _onboardingViewModel;
        private readonly ISchedulers _schedulers;
        /// <summary>
        /// Replaced on every ShowAsync call and resolved only by the close handler, so only the
        /// task from the latest call receives the result.
        /// </summary>
        private TaskCompletionSource<bool> _onboardingCompletionSource;
        private IDisposable _viewChangeSubscription;
        private OnboardingController _onboardingController;
        /// <summary>
        /// Token from AddObserver; the close handler needs it to unregister the observer.
        /// </summary>
        private NSObject _windowCloseToken;

        public OnboardingWindowService(
            [NotNull] IEventService eventService,
            [NotNull] IDialogService dialogService,
            [NotNull] ISchedulers schedulers,
            [NotNull] LateBound<OnboardingViewModel> onboardingViewModel)
            : base(dialogService, eventService)
        {
            // Guard Clauses
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService), "[NullGuard] dialogService is null.");
            }

            if (schedulers == null)
            {
                throw new ArgumentNullException(nameof(schedulers), "[NullGuard] schedulers is null.");
            }

            if (onboardingViewModel == null)
            {
                throw new ArgumentNullException(nameof(onboardingViewModel), "[NullGuard] onboardingViewModel is null.");
            }

            _onboardingViewModel = onboardingViewModel;
            _schedulers = schedulers;
        }

        protected override string EventTag => "Onboarding";

        [NotNull] 
        public Task<bool> ShowAsync()
        {
            // A fresh source per call lets each show return a task that has not yet completed.
            _onboardingCompletionSource =
                new TaskCompletionSource<bool>();

            Show();
            
            // Task on a TaskCompletionSource is never null, so the throw branch is only a guard.
            return _onboardingCompletionSource.Task ??                   
                // Guard Clause
                throw new InvalidOperationException(
                    "[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWindowService::ShowAsync()' is null.");
        }

        protected override void InternalShow()
        {
            // The window, controller and view model are built when no window is open; later calls
            // simply bring the existing window forward.
            if ((WindowController == null) &&
                (_onboardingController == null) &&
                (ViewModel == null))
            {
                ViewModel = _onboardingViewModel.Invoke();
                
                var storyBoard = NSStoryboard.FromName("Onboarding", null);
                WindowController = storyBoard.InstantiateInitialController() as NSWindowController;
                WindowController.Window.Title = Strings.clouddrive_desktop_title;
                WindowController.Window.BackgroundColor = NSColor.White;

                // Passing the window as the object filters the notification, so only this window
                // closing runs the handler.
                _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(
                    NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);

                _onboardingController =
                    new OnboardingController(ViewModel, storyBoard, WindowController, _schedulers);
            }
            
            // Recorded on every show, including when an already built window is just brought
            // forward.
            App.AddHealthMetric(HealthMetrics.WindowOpened.Onboarding);

            WindowController.ShowWindow(null);
        }
        
        protected override void InternalClose() => WindowController?.Close();

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();

            // Unregistering first stops a second close notification for this window from running
            // the teardown again.
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            // Clearing the controller is one of the three conditions InternalShow checks before it
            // builds a new window.
            _onboardingController = null;
            _viewChangeSubscription?.Dispose();
            _viewChangeSubscription = null;
            // True only when the state is Completed; a window closed in any other state yields
            // false. TrySetResult does nothing if the task is already resolved.
            _onboardingCompletionSource?.TrySetResult(ViewModel.OnboardingState == OnboardingState.Completed);

            ViewModel?.ExitCommand.Execute(1);
            
            base.OnWindowCloseHandler(notification);
        }
    }
}
