/*
 * Registers the onboarding view models, the onboarding info service and the workflow parts that
 * run onboarding at startup. The view models, the info service and the workflow manager are single
 * shared instances. The startup step and each workflow task are created fresh on every resolve.
 */
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks;
using Autofac;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class OnboardingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<SyncOnboardingPageViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<OnboardingViewModel>().AsSelf().SingleInstance();
            // It is registered only as IOnboardingInfo, so resolving the concrete OnboardingInfo
            // class fails.
            builder.RegisterType<OnboardingInfo>().As<IOnboardingInfo>().SingleInstance();

            // The startup step, its workflow and the workflow's tasks are resolved by type (Locator).
            builder.RegisterType<WorkflowManagerTask<OnboardingWorkflowManager>>().AsSelf();
            builder.RegisterType<OnboardingWorkflowManager>().AsSelf().SingleInstance();
            builder.RegisterType<ShowOnboardingTask>().AsSelf();
            builder.RegisterType<SyncSetupTask>().AsSelf();
            builder.RegisterType<FinishOnboardingTask>().AsSelf();
        }
    }
}
