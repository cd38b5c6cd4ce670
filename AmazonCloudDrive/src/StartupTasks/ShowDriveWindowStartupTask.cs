/*
 * Opens the drive window at startup for customers who have finished onboarding, when the status
 * window was requested or the user launched the app. Before showing the window, the run publishes
 * a UI-ready event, tags the launch source, and records the window-launch time if this call stops
 * the shared boot stopwatch.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.OnboardingWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.Always)]
    public class ShowDriveWindowStartupTask : StartupTask
    {
        private readonly IDriveWindowService _driveWindowService;
        private readonly IOnboardingInfo _onboardingInfo;
        private readonly IEventService _eventService;
        private readonly IHealthMetricService _healthMetricService;

        public ShowDriveWindowStartupTask(
            IDriveWindowService driveWindowService,
            IOnboardingInfo onboardingInfo,
            IEventService eventService,
            IHealthMetricService healthMetricService)
        {
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
            _onboardingInfo = onboardingInfo ?? throw new ArgumentNullException(nameof(onboardingInfo));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            if (!_onboardingInfo.IsOnboardingComplete)
            {
                return Task.FromResult(false);
            }

            // If user-initiated in Established mode, show drive window.
            // Only true when someone starts the app, and not for auto-launch on login.
            var showDriveWindow = args.ShowStatusWindow || ArgsFilter.IsUserInitiatedStartup(args);
            return Task.FromResult(showDriveWindow);
        }

        protected override Task InternalRun(StartupContext args)
        {
            _eventService.Publish(new AppUiReadyEvent());  // Used to detect that we can stop reporting the unresponsiveness of the app

            var launchSource = DriveWindowLaunchSource.Unknown;
            // Both tray startup flags map to the dock-icon source. Every other startup source
            // stays Unknown.
            if (args.StartupSource == AppStartupFlags.TrayActive || args.StartupSource == AppStartupFlags.TrayInactive)
            {
                launchSource = DriveWindowLaunchSource.FromDockIcon;
            }

            // The metric is sent only when StopWindowLaunchedStopwatch returns true. The first-run
            // window task stops the same stopwatch but records it under a first-time-user metric.
            if (BootPerformanceTasks.StopWindowLaunchedStopwatch())
            {
                // Convert.ToInt64 rounds the seconds to the nearest whole number, and halves go to
                // the even value: 2.5 s is recorded as 2 and 3.5 s as 4.
                _healthMetricService.AddHealthMetric(HealthMetrics.ClientPerformance.WindowLaunchedTimeInSecondsExistingUser, Convert.ToInt64(BootPerformanceTasks.WindowLaunchedTime.TotalSeconds));
            }

            // The initial screen comes from the drive window service itself, so this task supplies
            // only the launch source.
            var driveWindowParams = new DriveWindowParams
            {
                InitialScreen = _driveWindowService.InitialScreen,
                LaunchSource = launchSource
            };
            _driveWindowService.Show(driveWindowParams);
            return Task.CompletedTask;
        }
    }
}
