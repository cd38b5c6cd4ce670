/*
 * Swaps the onboarding window's content as the onboarding view model moves between states. Each
 * OnboardingState change is observed on the main-thread scheduler and checked against the three
 * states that have a screen. For those, a controller is created from the storyboard under the
 * state's name and replaces the window's current content controller, which is then disposed.
 * Dispose ends the subscription and disposes the window controller.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using Foundation;

namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
    public class OnboardingController : IDisposable
    {
        private readonly OnboardingViewModel _viewModel;
        private readonly CompositeDisposable _scope;

        private NSStoryboard      _storyboard;
        private NSWindowController _windowController;
        private OnboardingState _lastState;
        private static readonly HashSet<OnboardingState> ViewableStates = new HashSet<OnboardingState>
        {
            OnboardingState.Education,
            OnboardingState.SetupSync,
            OnboardingState.SetupComplete
        };

        public OnboardingController(OnboardingViewModel viewModel, NSStoryboard storyboard, NSWindowController windowController, ISchedulers schedulers)
        {
            _storyboard = storyboard.ArgNotNull(nameof(storyboard));
            _windowController = windowController.ArgNotNull(nameof(windowController));
            _scope = new CompositeDisposable();

            _viewModel = viewModel.ArgNotNull(nameof(viewModel));

            _viewModel.ObservableForPropertyValue(prop=>prop.OnboardingState)
                      .ObserveOn(schedulers.MainThreadScheduler)
                      .Subscribe(OnStateChanged)
                      .WithScope(_scope);
        }

        private void OnStateChanged(OnboardingState state)
        {
            // Repeated notifications for the state already shown leave the current content in
            // place, as do states such as Completed that have no screen.
            if (_lastState == state || !ViewableStates.Contains(state))
            {
                return;
            }

            // The storyboard identifier must equal the enum member's name, for example SetupSync.
            var controller = (NSViewController)_storyboard.InstantiateControllerWithIdentifier(state.ToString());
            var oldController = _windowController.ContentViewController;

            _windowController.ContentViewController = controller;

            oldController.Dispose();
            _lastState = state;
        }

        public void Dispose()
        {
            _scope.Dispose();
            _windowController.Dispose();
            _windowController = null;
        }
    }
}
