/*
 * Workflow step that opens the onboarding window when the startup context is enabling sync,
 * handing that context to the view model first.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workflow;

namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks
{
    public class ShowOnboardingTask : WorkflowTask
    {
        private readonly IOnboardingWindowService _onboardingWindowService;
        private readonly LateBound<OnboardingViewModel> _onboardingViewModel;

        public ShowOnboardingTask(IOnboardingWindowService onboardingWindowService, LateBound<OnboardingViewModel> onboardingViewModel)
        {
            _onboardingWindowService = onboardingWindowService.ArgNotNull(nameof(onboardingWindowService));
            _onboardingViewModel = onboardingViewModel.ArgNotNull(nameof(onboardingViewModel));
        }

        protected override Task<bool> InternalRun(StartupContext args)
        {
            // The view model is obtained through the LateBound wrapper only when the step runs,
            // not when the task is constructed.
            var viewModel = _onboardingViewModel.Invoke();
            // Context is set before Show, so the window's view model already holds it.
            viewModel.Context = args;
            _onboardingWindowService.Show();
            return Task.FromResult(true);
        }

        public override bool ShouldRun(StartupContext args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args", "[NullGuard] args is null.");
            }
            // A null context throws; otherwise the step runs only when EnablingSync is true.
            return args.EnablingSync;
        }
    }
}
