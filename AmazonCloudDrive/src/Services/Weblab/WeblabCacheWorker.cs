/*
 * Periodically refreshes every weblab assignment already held in the cache, for as long as the
 * worker's run loop is active. RunLoop awaits an Rx pipeline that fires on a fixed interval taken
 * from settings and runs one refresh per tick, strictly one after another. Each refresh reads the
 * cache keys, asks the weblab manager for every assignment in parallel, and records attempt,
 * success or failure health metrics. Failures are logged and swallowed so the timer keeps running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using ReactiveUI;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.Weblab
{
    [UsedImplicitly]
    public class WeblabCacheWorker : RunLoopWorker
    {
        private readonly IWeblabCache _weblabCache;
        private readonly IWeblabManager _weblabManager;
        private readonly ILogger _logger;
        private readonly IHealthMetricService _healthMetricService;

        public WeblabCacheWorker([NotNull] IAppSettings appSettings, [NotNull] TickTockTimer timer, [NotNull] ILogger logger, [NotNull] IWeblabManager weblabManager, [NotNull] IWeblabCache weblabCache, [NotNull] IHealthMetricService healthMetricService) : base(appSettings, timer, logger)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            _weblabCache = weblabCache ?? throw new ArgumentNullException(nameof(weblabCache));
            _weblabManager = weblabManager ?? throw new ArgumentNullException(nameof(weblabManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric { get; } = HealthMetrics.WorkerCrash.WeblabCache;
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric { get; } = HealthMetrics.WorkerRestartedTooManyTimes.WeblabCache;
        public override Action<Exception> UnhandledException { get; set; }
        
        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Interval never completes, so this task ends only when the token is cancelled or the
            // pipeline faults.
            await RunLoopObservable().ToTask(cancellationToken).ConfigureAwait(false);
        }

        public IObservable<Unit> RunLoopObservable()
        {
            // The first tick fires one full interval after subscription, not immediately. Concat
            // waits for each refresh to finish before starting the next, so a slow refresh delays
            // later ticks instead of overlapping them.
            return Observable.Interval(TimeSpan.FromSeconds(AppSettings.WeblabCacheIntervalInSeconds), RxApp.TaskpoolScheduler)
                .Select(time => Observable.FromAsync(async token =>
                {
                    await RefreshCache(token);
                }, RxApp.TaskpoolScheduler)
                ).Concat().ToUnit().SubscribeOn(RxApp.TaskpoolScheduler);
        }

        private async Task RefreshCache(CancellationToken cancellationToken)
        {

            // This is checked on each tick, so a settings change takes effect at the next refresh
            // without restarting the worker.
            if (!AppSettings.WeblabEnabled)
            {
                return;
            }

            _logger.Debug("Refreshing weblab cache");
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.CacheWorkerRefresh, Pivots.Attempt.Attempt, level: LogEventLevel.Information);

            // The keys are copied into a list and upper-cased invariantly before any request
            // starts; for example "abc" becomes "ABC".
            var requestedWeblabNames = new List<string>(_weblabCache.GetAll().Keys.Select(k => k.ToUpperInvariant()));
            var tasks = requestedWeblabNames.Select(_weblabManager.GetTreatmentAssignment);
            var aggregateTask = Task.WhenAll(tasks);
            try
            {
                // Awaiting rethrows only the first failure; the aggregate task's Exception still
                // holds every inner exception, and the catch block logs each one individually.
                await aggregateTask;
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.CacheWorkerRefresh, Pivots.Attempt.Success, level: LogEventLevel.Information);
            }
            catch
            {
                _logger.Error(aggregateTask.Exception, "Failed to refresh weblab cache.");
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Weblab.CacheWorkerRefresh, Pivots.Attempt.Failed, level: LogEventLevel.Information);
                // Handle returns true for every inner exception, so nothing is rethrown and the Rx
                // loop survives the failed refresh.
                aggregateTask.Exception?.Handle(ex =>
                {
                    _logger.Error(ex, "Failed to get assignment.");
                    return true;
                });
            }
        }
    }
}
