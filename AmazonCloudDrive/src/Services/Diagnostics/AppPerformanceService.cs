/*
 * Runs the performance sampling loop as a background worker. It owns one Diagnostics instance and
 * an Aggregator built on it, and on each pass it waits the configured interval and then has the
 * aggregator take a sample. The report period is therefore the interval times the aggregator's
 * reporting count: 60 seconds times 10 samples gives one report every ten minutes. The crash and
 * restart metric properties name this worker's Performance metrics.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Diagnostics;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.Workers;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    public sealed class AppPerformanceService : RunLoopWorker, IAppPerformanceService
    {
        private readonly IAggregator _aggregator;

        public AppPerformanceService(IAppSettings appSettings, IAppStatus appStatus, IDriveWindowService driveWindowService, TickTockTimer timer, ILogger logger, IHealthMetricService healthMetricService)
            : base(appSettings, timer, logger)
        {
            if (appSettings == null)
            {
                throw new System.ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }

            if (appStatus == null)
            {
                throw new System.ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            }

            if (driveWindowService == null)
            {
                throw new System.ArgumentNullException("driveWindowService", "[NullGuard] driveWindowService is null.");
            }

            if (timer == null)
            {
                throw new System.ArgumentNullException("timer", "[NullGuard] timer is null.");
            }

            if (logger == null)
            {
                throw new System.ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (healthMetricService == null)
            {
                throw new System.ArgumentNullException("healthMetricService", "[NullGuard] healthMetricService is null.");
            }

            // The same Diagnostics instance is exposed publicly and handed to the aggregator, so
            // callers read the very objects that are being sampled.
            Diagnostics = new Diagnostics();
            _aggregator = new Aggregator(appSettings, appStatus, driveWindowService, Diagnostics, healthMetricService);
        }

        public IDiagnostics Diagnostics { get; }

        public override Action<Exception> UnhandledException { get; set; }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.Performance;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.Performance;

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // The interval is read from settings on each pass, so a changed value applies from
                // the next wait. Cancelling the token during the wait makes Task.Delay throw a
                // TaskCanceledException out of RunLoop, rather than ending the loop through its
                // condition.
                await Task
                    .Delay(TimeSpan.FromSeconds(AppSettings.AppPerformanceAggregationIntervalInSeconds),
                           cancellationToken)
                    .ConfigureAwait(false);

                // Sampling follows the wait, so the first sample is taken one full interval after
                // the loop starts.
                _aggregator.Aggregate();
            }
        }
    }
}
