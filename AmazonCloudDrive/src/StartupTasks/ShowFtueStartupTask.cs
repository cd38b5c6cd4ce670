/*
 * Shows the first-run window to customers whose stored first-run version is below 1 and records
 * that it should open. It sets the version to 1 once the dialog has completed without an
 * exception.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.FtueWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ShowFtueStartupTask : StartupTask
    {
        private readonly IFtueWindowService _ftueWindowService;

        private readonly ICustomerSettings _customerSettings;
        private readonly IEventService _eventService;
        private readonly IHealthMetricService _healthMetricService;

        public ShowFtueStartupTask(IFtueWindowService ftueWindowService, ICustomerSettings customerSettings, IEventService eventService, IHealthMetricService healthMetricService)
        {
            _ftueWindowService = ftueWindowService ?? throw new ArgumentNullException(nameof(ftueWindowService));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
           // Any value under 1, including 0, selects this task. A stored value of 1 or higher
           // skips it.
           return Task.FromResult(_customerSettings.FtueVersion < 1); 
        }

        protected override async Task InternalRun(StartupContext args)
        {
            App.AddBusinessMetric(BusinessMetrics.FtueShouldOpen);
            _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.ShouldOpen);

            try
            {
                await OpenNativeFtue(FtueWindowSource.FirstTimeOpened).NoContext();
                // Reached only if the dialog completes without throwing. On failure the version
                // stays below 1, so InternalShouldRun keeps selecting this task on later startups.
                _customerSettings.FtueVersion = 1;
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the task itself completes.
                App.Logger.Error("Failed to get WebLab treatment and record trigger: " + e.Message);
            }
        }

        private async Task OpenNativeFtue(FtueWindowSource ftueWindowSource)
        {
            _eventService.Publish(new AppUiReadyEvent()); // Used to detect that we can stop reporting the unresponsiveness of the app

            // Uses the same boot stopwatch as the drive window task, but records it under the
            // first-time-user metric. Convert.ToInt64 rounds the seconds the same way.
            if (BootPerformanceTasks.StopWindowLaunchedStopwatch())
            {
                _healthMetricService.AddHealthMetric(HealthMetrics.ClientPerformance.WindowLaunchedTimeInSecondsFirstTimeUser, Convert.ToInt64(BootPerformanceTasks.WindowLaunchedTime.TotalSeconds));
            }

            // Awaited, so the version is not updated until the dialog's task completes.
            await _ftueWindowService.ShowDialog(ftueWindowSource).NoContext();

            await Task.Delay(100).NoContext();
        }
    }
}
