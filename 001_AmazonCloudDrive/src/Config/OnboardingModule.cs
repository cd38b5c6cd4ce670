using Amazon.CloudDrive.UI.OnboardingWindow;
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

            // Both onboarding view models are singletons, so reopening onboarding keeps earlier
            // page state.
            builder.RegisterType<SyncOnboardingPageViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<OnboardingViewModel>().AsSelf().SingleInstance();
            // A single onboarding info instance is shared by every consumer.
            builder.RegisterType<OnboardingInfo>().As<IOnboardingInfo>().SingleInstance();
        }
    }
}
