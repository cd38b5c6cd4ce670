/*
 * Workflow step that closes out onboarding. When run, it records a Done click metric, marks the
 * view model Completed and saves its settings, closes the onboarding window, flags the startup
 * context as having shown onboarding, and publishes OnboardingCompletedEvent. It then shows a
 * welcome notice and enables startup status only when the context is not enabling sync. Finally it
 * tries to create a desktop shortcut for each app mode flag that is set. ShouldRun accepts any
 * non-null context. OnboardingExtensions offers a separate Exit helper that quits the app through
 * IAppShutdown.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workflow;
using Serilog;
using Splat;

namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks
{
    public class FinishOnboardingTask : WorkflowTask
    {
        private readonly IOnboardingWindowService _onboardingWindowService;
        private readonly OnboardingViewModel _onboardingViewModel;
        private readonly IEventService _eventService;
        private readonly IFileSystem _fileSystem;
        private readonly IAppIconService _appIconService;
        private readonly IAppStartup _appStartup;

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public FinishOnboardingTask(IOnboardingWindowService onboardingWindowService,
                                    OnboardingViewModel onboardingViewModel,
                                    IEventService eventService,
                                    IFileSystem fileSystem,
                                    IAppIconService appIconService,
                                    IAppStartup appStartup)
        {
            _onboardingWindowService = onboardingWindowService.ArgNotNull(nameof(onboardingWindowService));
            _onboardingViewModel = onboardingViewModel.ArgNotNull(nameof(onboardingViewModel));
            _eventService = eventService.ArgNotNull(nameof(eventService));
            _fileSystem = fileSystem.ArgNotNull(nameof(fileSystem));
            _appIconService = appIconService.ArgNotNull(nameof(appIconService));
            _appStartup = appStartup.ArgNotNull(nameof(appStartup));
        }

        protected override Task<bool> InternalRun(StartupContext args)
        {
            App.AddBusinessMetric(BusinessMetrics.OnboardingScreenClick, 1, OnboardingMetricsEventTag.Done.ToString());

            // The state is set before SaveSettings, so SaveSettings runs with the state already
            // Completed.
            _onboardingViewModel.OnboardingState = OnboardingState.Completed;
            _onboardingViewModel.SaveSettings();
            _onboardingWindowService.Close();
            args.CustomerWasShownOnboardingWindow = true;

            _eventService.Publish(new OnboardingCompletedEvent());

            // ShowOnboardingTask.ShouldRun is true only when EnablingSync is set; in the opposite
            // case, this step shows a welcome notice and enables startup status.
            if (!args.EnablingSync)
            {
                _appIconService.ShowBalloonTip(Strings.clouddrive_desktop_stub_installer_welcome_view_welcome,
                                               Strings.clouddrive_desktop_mac_notification_statuswindowclosedfirsttime_message,
                                               7000);

                _appStartup.SetApplicationStartupStatus(true);
            }

            // The two checks are independent: an app mode with both the Backup and Sync flags gets
            // both shortcuts, and a mode with neither gets none.
            if (_onboardingViewModel.AppMode.HasFlag(AppMode.Backup))
            {
                // These TryCreateShortcut arguments match the ones UpdateShortcutTask uses to
                // recreate the same shortcut, and the bool result is ignored here.
                _fileSystem.TryCreateShortcut("Amazon Backup",
                                              "New shortcut for backup tab view",
                                              "--source-desktop --show-status-window");
            }

            if (_onboardingViewModel.AppMode.HasFlag(AppMode.Sync))
            {
                _fileSystem.TryCreateShortcut("Amazon Drive",
                                              "New shortcut for opening sync",
                                              "--source-desktop --show-sync-folder");
            }

            return Task.FromResult(true);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override bool ShouldRun(StartupContext args)
        {
            // Any non-null context runs this step; unlike ShowOnboardingTask, it does not depend
            // on EnablingSync.
            if (args == null)
            {
                throw new ArgumentNullException("args", "[NullGuard] args is null.");
            }
            return true;
        }
    }

    public static class OnboardingExtensions
    {
        /// <summary>
        /// Resolves the shutdown service from the Splat locator at call time and asks it to quit.
        /// </summary>
        public static void Exit()
        {
            var app = Locator.Current.GetService<IAppShutdown>();
            app.Quit();
        }
    }

}
