/*
 * Serves experiment treatments from a native client and keeps them current from a background loop.
 * The constructor enables the client only when the remote EnableWeblabClient treatment is T1, then
 * builds the native client synchronously; a failed build disables it again. GetTreatment answers
 * from _treatmentCache and fills it on a miss. RunLoop periodically re-queries every registered
 * experiment in parallel, writes the results to the same cache and pushes real changes through the
 * subject that GetTreatmentAsObservable filters per experiment. While disabled, GetTreatment
 * returns Control and refreshes leave the cache untouched.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Workers;
using Amazon.Weblab.Client;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.WeblabClient
{
    /// <summary>
    /// Weblab client for the desktop app.
    /// Implements RunLoopWorker for continuous refresh of all registered experiments.
    /// </summary>
    public class WeblabDesktopClient : RunLoopWorker, IWeblabExperimentHelper, IDisposable
    {
        private IWeblabNativeClient _nativeClient;
        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool _disposed;
        private readonly IAppInfo _appInfo;
        private readonly Mutable<ICustomerInfo> _mutableCustomerInfo;
        private readonly IDomainProvider _domainProvider;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly IHealthMetricService _healthMetricService;
        /// <summary>
        /// Set once from the remote setting in the constructor and cleared if initialization fails.
        /// RefreshTreatments re-reads the remote setting on each tick instead of using this flag.
        /// </summary>
        private bool _isEnabled;
        /// <summary>
        /// Concurrent because GetTreatment callers and the parallel refresh tasks read and write it
        /// from different threads; keyed by ExperimentId.
        /// </summary>
        private readonly ConcurrentDictionary<string, WeblabTreatment> _treatmentCache = new();
        /// <summary>
        /// A plain Subject does not replay, so subscribers see only changes emitted after they
        /// subscribe.
        /// </summary>
        private readonly Subject<TreatmentChange> TreatmentChanges = new();

        /// <summary>
        /// Initializes the native client and immediately fetches treatment. Weblab client is only enabled if enableWeblabClient global experiment is treated. 
        /// </summary>
        /// <param name="appInfo"></param>
        /// <param name="customerInfo"></param>
        /// <param name="domainProvider"></param>
        /// <param name="remoteExperimentHelper"></param>
        /// <param name="appSettings"></param>
        /// <param name="timer"></param>
        /// <param name="logger"></param>
        /// <param name="healthMetricService"></param>
        public WeblabDesktopClient(IAppInfo appInfo, Mutable<ICustomerInfo> customerInfo, IDomainProvider domainProvider,
            IRemoteExperimentHelper remoteExperimentHelper, IAppSettings appSettings, TickTockTimer timer, ILogger logger,
            IHealthMetricService healthMetricService) : base(appSettings, timer, logger)
        {
            if (timer == null) throw new ArgumentNullException(nameof(timer));

            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            _mutableCustomerInfo = customerInfo ?? throw new ArgumentNullException(nameof(customerInfo));
            _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
            _remoteExperimentHelper = remoteExperimentHelper ?? throw new ArgumentNullException(nameof(remoteExperimentHelper));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));

            // Compares the remote treatment string with the name "T1"; any other value leaves the
            // client disabled and skips initialization.
            _isEnabled = _remoteExperimentHelper.GetTreatment(_appSettings.EnableWeblabClient) == WeblabTreatment.T1.ToString();

            if (_isEnabled)
            {
                // Blocks the constructor until InitializeAsync completes, so the native client
                // exists before the first GetTreatment when the client is enabled.
                InitializeAsync().Wait();
            }
        }

        private async Task InitializeAsync()
        {
            App.Logger.Information("[WeblabNativeClient][Desktop] Initializing Weblab Native Client");

            App.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.Initialization,
                Pivots.Attempt.Attempt, 1);

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // Builds against the production domain with this app's package name and version,
                // and applies the init timeout from WeblabNativeClientInitTimeoutInSeconds.
                _nativeClient = await WeblabClientBuilder.Create()
                    .WithDomain(AmazonWeblabDomain.Prod)
                    .WithAppId(_appInfo.PackageName)
                    .WithAppVersion(_appInfo.AssemblyVersion)
                    .WithLogHandler(OnWeblabLogReceived)
                    .WithMetricHandler(OnMetricsWriter)
                    .WithWorkingDirectory(Constants.WeblabNativeClientPath)
                    .WithTimeout(TimeSpan.FromSeconds(_appSettings.WeblabNativeClientInitTimeoutInSeconds))
                    .BuildAsync();

                // The --weblab=NAME:TREATMENT start options win over the treatments served.
                foreach (var weblabOverride in App.WeblabOverrides)
                {
                    // "C" (control) is the name the experiment service and WeblabManager use.
                    var treatmentName = weblabOverride.Value == "C" ? nameof(WeblabTreatment.Control) : weblabOverride.Value;
                    // Names are parsed case-sensitively against WeblabTreatment, so "C" becomes
                    // Control and "T1" becomes T1; a value matching no member is skipped without a
                    // log entry.
                    if (Enum.TryParse(treatmentName, out WeblabTreatment overrideTreatment))
                    {
                        // The native API takes the treatment as its integer value.
                        _nativeClient.SetLocalOverride(weblabOverride.Key, (int)overrideTreatment);
                    }
                }

                stopwatch.Stop();
                var initTime = stopwatch.Elapsed.TotalSeconds;

                App.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.Initialization,
                                         Pivots.Attempt.Success, 1);
                // Convert.ToInt64 rounds the seconds to the nearest whole number, with halves
                // going to even: 2.6 s is reported as 3 and 2.5 s as 2.
                App.AddHealthMetric(HealthMetrics.WeblabNativeClient.InitializationTimeInSeconds, Convert.ToInt64(initTime));

                App.Logger.Information("[WeblabNativeClient][Desktop] Weblab Native Client initialized successfully in {InitTime:F2} seconds", initTime);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                var failureTime = stopwatch.Elapsed.TotalSeconds;
                App.Logger.Error($"[WeblabNativeClient][Desktop][Fatal] Initialization failed after {failureTime:F2} seconds: {ex.Message}");

                App.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.Initialization,
                                         Pivots.Attempt.Failed, 1);

                // Writes a crash log but does not rethrow, so construction still completes.
                App.WriteCrashLog(HealthMetrics.Crash.WeblabNativeClient, ex, "[WeblabDesktopClient] - Initialization Failure");
                // From here on, GetTreatment answers Control and NotifyTreatmentRefresh ignores
                // refresh results.
                _isEnabled = false;
            }
        }

        /// <summary>
        /// Handles log messages from the native client
        /// </summary>
        private void OnWeblabLogReceived(object sender, WeblabLogEventArgs e)
        {
            // Maps each native log level to the matching Serilog level; any level not listed goes
            // to Verbose.
            switch (e.Level)
            {
                case AmazonWeblabLogLevel.Debug:
                    App.Logger.Debug(e.Message);
                    break;
                case AmazonWeblabLogLevel.Info:
                    App.Logger.Information(e.Message);
                    break;
                case AmazonWeblabLogLevel.Warn:
                    App.Logger.Warning(e.Message);
                    break;
                case AmazonWeblabLogLevel.Error:
                    App.Logger.Error(e.Message);
                    break;
                default:
                    App.Logger.Verbose(e.Message);
                    break;
            }
        }

        /// <summary>
        ///  Metrics is not yet supported on Desktop.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMetricsWriter(object sender, WeblabMetricEventArgs e) { }

        /// <summary>
        /// Gets the cached treatment for an experiment. If not cached then fetches it from the native client. 
        /// </summary>
        /// <param name="weblabExperiment"></param>
        /// <returns>WeblabTreatment</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public WeblabTreatment GetTreatment(WeblabExperiment weblabExperiment)
        {
            if (weblabExperiment == null)
            {
                throw new ArgumentNullException(nameof(weblabExperiment));
            }

            // Default to control when the Native client is disabled.
            // Required because other components might call this method even when the client is disabled.
            if (!_isEnabled)
            {
                // This answer is not stored in _treatmentCache.
                return WeblabTreatment.Control;
            };            

            // A cached value, whether from an earlier miss or a background refresh, is returned
            // without calling the native client.
            if (_treatmentCache.TryGetValue(weblabExperiment.ExperimentId, out var cachedTreatment))
            {
                return cachedTreatment;
            }

            // Native-client exceptions other than the handled error code reach the caller from
            // here and nothing is cached. Two callers that miss at the same time each query the
            // native client, and the later write wins.
            var treatment = GetTreatmentFromNativeClient(weblabExperiment);
            _treatmentCache[weblabExperiment.ExperimentId] = treatment;
            return treatment;
        }

        /// <summary>
        /// Returns subject for observers to publish treatments for the given experiment.
        /// </summary>
        /// <param name="experiment"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public IObservable<TreatmentChange> GetTreatmentAsObservable(WeblabExperiment experiment)
        {
            if (experiment == null)
            {
                throw new ArgumentNullException(nameof(experiment));
            }

            // All observers share one subject; the filter passes only changes whose ExperimentId
            // equals the requested one.
            return TreatmentChanges.Where(change => change.Experiment.ExperimentId == experiment.ExperimentId);
        }

        /// <summary>
        /// Fetches the treatment from the native client
        /// </summary>
        /// <param name="weblabExperiment"></param>
        /// <returns></returns>
        private WeblabTreatment GetTreatmentFromNativeClient(WeblabExperiment weblabExperiment)
        {
            try
            {
                var customerInfo = _mutableCustomerInfo.TryInvoke();
                // When TryInvoke yields null, the literal "UNKNOWN" is sent as the customer id.
                var customerId = customerInfo is not null ? customerInfo.CustomerId : "UNKNOWN";
                var weblabTreatmentRequest = new WeblabTreatmentRequest
                {
                    CustomerId = customerId,
                    ExperimentId = weblabExperiment.ExperimentId,
                    ObfuscatedMarketplaceId = _domainProvider.GetMarketplaceId(),
                    SessionId = App.WeblabSessionId
                };

                var weblabTreatmentResult = _nativeClient.GetTreatment(weblabTreatmentRequest);

                // The integer result is cast straight to the enum, which C# allows even for values
                // with no named member.
                return (WeblabTreatment)weblabTreatmentResult.Treatment;
            }
            catch (WeblabTreatmentException ex)
            {
                // Error code -3 is answered with Control. Every other WeblabTreatmentException is
                // rethrown, and other exception types are not caught here at all.
                if (ex.ErrorCode == -3)
                {
                    return WeblabTreatment.Control;
                }

                throw;
            }
        }

        /// <summary>
        /// Notifies observers of treatment refresh and updates cache. Does not notify if newTreatment is the same.
        /// </summary>
        /// <param name="experiment"></param>
        /// <param name="newTreatment"></param>
        private void NotifyTreatmentRefresh(WeblabExperiment experiment, WeblabTreatment newTreatment)
        {
            // Skip treatment updates when client is disabled
            // This prevents unnecessary defaulting in the _treatmentCache
            if (!_isEnabled)
            {
                return;
            }
            
            var experimentId = experiment.ExperimentId;
            var treatmentChanged = false;
            // Stays Control when the experiment had no cached value, so a first refresh counts as
            // a change from Control. With no entry, a new T1 emits Control to T1, and a new
            // Control emits Control to Control.
            var previousTreatment = WeblabTreatment.Control;

            // Check if treatment has actually changed
            if (_treatmentCache.TryGetValue(experimentId, out var cachedTreatment))
            {
                // Equal treatments leave the flag false, so a refresh returning T1 over a cached
                // T1 only rewrites the cache.
                if (cachedTreatment != newTreatment)
                {
                    treatmentChanged = true;
                    previousTreatment = cachedTreatment;
                }
            }
            else
            {
                treatmentChanged = true; // New treatment
            }

            // Update cache
            _treatmentCache[experimentId] = newTreatment;

            // Only notify observers if treatment actually changed
            if (treatmentChanged)
            {
                // The cache is written before observers are notified, so an observer that calls
                // GetTreatment sees the new value.
                TreatmentChanges.OnNext(new TreatmentChange(experiment, previousTreatment, newTreatment));
            }
        }

        public void Dispose()
        {
            // Only the native client and the subject are released here.
            if (!_disposed)
            {
                _nativeClient?.Dispose();
                TreatmentChanges?.Dispose();

                _disposed = true;
            }
        }

        /// <summary>
        /// These overrides tell the RunLoopWorker base which crash and restart metrics belong to
        /// this worker.
        /// </summary>
        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.WeblabNativeClient;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.WeblabNativeClient;

        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// Runs the worker in a loop. Overriding this is optional, but we can provide a Default implementation.
        /// </summary>
        /// <returns></returns>
        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Observable.Interval never completes, so this task ends only when the token is
            // cancelled or the sequence errors; cancellation also disposes the subscription.
            await RunLoopObservable().ToTask(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes all registered experiments treatments in configured intervals using observables.
        /// </summary>
        /// <returns></returns>
        private IObservable<Unit> RunLoopObservable()
        {
            // The first refresh comes one interval after subscription, not immediately. Concat
            // runs one refresh at a time, so a refresh that outlasts the interval delays the next
            // one instead of overlapping it.
            return Observable.Interval(TimeSpan.FromSeconds(AppSettings.WeblabNativeTreatmentRefreshIntervalInSeconds), RxApp.TaskpoolScheduler)
                             .Select(_ => Observable.FromAsync(async (token) =>
                             {
                                 await RefreshTreatments(token);
                             }, RxApp.TaskpoolScheduler))
                             .Concat()
                             .Select(_ => Unit.Default)
                             .SubscribeOn(RxApp.TaskpoolScheduler);
        }
        /// <summary>
        /// Refreshes the treatment for all the registered experiments.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task RefreshTreatments(CancellationToken cancellationToken)
        {
            // Skip refresh if not in T1
            if (_remoteExperimentHelper.GetTreatment(_appSettings.EnableWeblabClient) != WeblabTreatment.T1.ToString())
            {
                // The remote setting is checked on every tick, so moving it away from T1 stops
                // refreshes without restarting the worker.
                return;
            }

            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.AllExperimentsTreatmentRefresh, Pivots.Attempt.Attempt, 1);

            try
            {
                var experiments = WeblabExperiments.GetRegisteredExperiments();
                // One Task.Run per experiment runs the native queries in parallel, and the token
                // only stops tasks that have not started. RefreshExperimentTreatment catches its
                // own errors, and its bool results are not checked, so the batch is recorded as a
                // success even when some experiments failed.
                var refreshTasks = experiments.Select(experiment => Task.Run(() => RefreshExperimentTreatment(experiment), cancellationToken));
                await Task.WhenAll(refreshTasks);

                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.AllExperimentsTreatmentRefresh, Pivots.Attempt.Success, 1);
            }
            catch (Exception ex)
            {
                // Reached for example when cancellation stops tasks before they run, since
                // per-experiment errors are caught inside RefreshExperimentTreatment.
                _logger.Error(ex, "[WeblabNativeclient][Desktop] Failed to refresh all experiments treatments.");
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.AllExperimentsTreatmentRefresh, Pivots.Attempt.Failed, 1);
            }
        }

        /// <summary>
        /// Refreshes the treatment for a registered experiment.
        /// </summary>
        /// <param name="experiment"></param>
        private bool RefreshExperimentTreatment(WeblabExperiment experiment)
        {
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.TreatmentRefresh, Pivots.Attempt.Attempt, 1);
            try
            {
                // Queries the native client directly instead of going through GetTreatment's cache
                // lookup, so each tick gets a fresh value.
                var changedTreatment = GetTreatmentFromNativeClient(experiment);
                NotifyTreatmentRefresh(experiment, changedTreatment);

                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.TreatmentRefresh, Pivots.Attempt.Success, 1);
                return true;
            }
            catch (Exception ex)
            {
                // A failure for one experiment is logged and counted without affecting the others
                // running in parallel.
                _logger.Error(ex, "[WeblabNativeclient][Desktop] Failed to refresh treatment for experiment {ExperimentId}", experiment.ExperimentId);
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.WeblabNativeClient.TreatmentRefresh, Pivots.Attempt.Failed, 1);
                return false;
            }
        }
    }
}
