/*
 * Listens on the general cloud drive event stream. At a CloudDriveGetChangesStartCompletedEvent it
 * stops the boot stopwatch and sends one startup health metric, choosing the cold or warm metric.
 */
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.StartupTasks;
using Serilog;
using Serilog.Events;
using System;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class SendBootMetricsEventHandler : CloudDriveEventHandler
    {
        private readonly ILogger _logger;

        public SendBootMetricsEventHandler(ILogger logger)
        {
            _logger = logger;
        }

        public override void OnNext(ICloudDriveEvent value)
        {
            if (value is CloudDriveGetChangesStartCompletedEvent)
            {
                BootPerformanceTasks.StopBootStopwatch();
                SendMetrics();
            }
        }

        public void SendMetrics()
        {
            // Boot time and onboarding time must both be set; otherwise it logs a warning and
            // returns while staying subscribed, so the next matching event tries again.
            if (!BootPerformanceTasks.BootTime.HasValue)
            {
                _logger.Warning("No value for boot time metric, skipping sending boot metrics.");
                return;
            }

            if (!BootPerformanceTasks.OnBoardingTime.HasValue)
            {
                _logger.Warning("No value for onboaring time metric, skipping sending boot metrics.");
                return;
            }

            // A missing cold-boot flag counts as a warm boot and goes to the plain startup time
            // metric.
            var isColdBoot = BootPerformanceTasks.ColdBoot.GetValueOrDefault();
            // Onboarding time is subtracted from boot time, e.g. 50 s boot with 20 s onboarding
            // reports 30; Convert.ToInt64 rounds the seconds, so 30.6 becomes 31.
            var bootTime = BootPerformanceTasks.BootTime.Value - BootPerformanceTasks.OnBoardingTime.Value;
            App.AddHealthMetric(
                isColdBoot ? HealthMetrics.Startup.ColdTime : HealthMetrics.Startup.Time, 
                Convert.ToInt64(bootTime.TotalSeconds),
                level: LogEventLevel.Information);

            // Unsubscribes only once a metric has been sent.
            Unsubscribe();
        }
    }
}
