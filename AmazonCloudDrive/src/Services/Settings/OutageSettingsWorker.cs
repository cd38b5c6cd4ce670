/*
 * Periodically downloads outage settings and writes them to outage-settings.json in local storage.
 * Start creates the timer, and a subscription made in the constructor recreates it whenever the
 * outage settings report a different refresh interval. Each tick queues a refresh on the thread
 * pool unless one is still running. A refresh records a metric and stops when the network is
 * unavailable; otherwise it fetches the JSON, skips saving when nothing usable came back, and
 * writes the rest. Request attempts, failures, successes and parse failures each produce health
 * metrics, and exceptions during a refresh are logged and counted rather than thrown.
 */
using Amazon.CloudDrive.Diagnostics;
using System;
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workers;
using Amazon.Diagnostics;
using Serilog;
using Serilog.Events;
using Amazon.Auth.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.Settings
{
    public class OutageSettingsWorker : BaseSettingsWorker, IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly IAppInfo _appInfo;
        private readonly IOutageSettings _outageSettings;
        private readonly ILogger _logger;
        private readonly INetworkDetector _networkDetector;
        private readonly IAppSettings _appSettings;
        private readonly IHealthMetricService _healthMetricService;
        /// <summary>
        /// True while a timer-started refresh runs; ticks arriving then return without queuing
        /// another.
        /// </summary>
        private bool _refreshing;
        private IDisposable? _unsubscribeTimer;
        /// <summary>
        /// Subscription to interval changes, kept so the finalizer can dispose it.
        /// </summary>
        private IDisposable? _observable;
        public OutageSettingsWorker(HttpClient client,
            TickTockTimer timer,
            IAppInfo appInfo,
            IOutageSettings outageSettings,
            IEnvironment environment,
            INetworkDetector networkDetector,
            ILogger logger,
            IAppSettings appSettings,
            IHealthMetricService healthMetricService
        ) : base(client, appInfo, environment, logger)
        {
            Guard.NotNull(client, nameof(client));
            Guard.NotNull(timer, nameof(timer));
            Guard.NotNull(appInfo, nameof(appInfo));
            Guard.NotNull(outageSettings, nameof(outageSettings));
            Guard.NotNull(environment, nameof(environment));
            Guard.NotNull(networkDetector, nameof(networkDetector));
            Guard.NotNull(logger, nameof(logger));
            Guard.NotNull(appSettings, nameof(appSettings));
            Guard.NotNull(healthMetricService, nameof(healthMetricService));

            _timer = timer;
            _appInfo = appInfo;
            _outageSettings = outageSettings;
            _networkDetector = networkDetector;
            _logger = logger;
            _healthMetricService = healthMetricService;
            _refreshing = false;
            _appSettings = appSettings;
            // Only a change in RefreshIntervalInSeconds reaches RecreateTimer. For values 300,
            // 300, 600, DistinctUntilChanged passes the first 300 and the 600 but drops the
            // repeated 300.
            _observable = _outageSettings.Changed.Select(settings => settings.RefreshIntervalInSeconds).DistinctUntilChanged().Subscribe((_) =>
            {
                RecreateTimer();
            });
        }

        ~OutageSettingsWorker()
        {
            _observable!.Dispose();
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.OutageSettings;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.OutageSettings;

        public Action<Exception>? UnhandledException { get; set; }

        /// <summary>
        /// The timer exists before the first refresh begins. The returned task yields true whether
        /// that refresh succeeds or fails.
        /// </summary>
        public Task<bool> Start()
        {
            CreateTimer();
            return RefreshFromCloud().ContinueWith((Task _) => true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.Settings.OutageSettingsWorker::Start()' is null.");
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose(); // just in case it hasn't already been disposed
            return Task.FromResult<bool>(true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.Settings.OutageSettingsWorker::Stop()' is null.");
        }

        private void RecreateTimer()
        {
            this.CreateTimer();
        }

        private void CreateTimer()
        {
            // The log reads Create when no subscription is held and Recreate otherwise. The old
            // subscription is disposed before the new one is made, so only one of them drives
            // ticks.
            string result = _unsubscribeTimer == null ? "Create" : "Recreate";
            _logger.Information($"{result} timer with interval: {_outageSettings.RefreshIntervalInSeconds} seconds.");
            _unsubscribeTimer?.Dispose();
            // The interval is a function that reads the current outage setting, not a value
            // captured now.
            _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_outageSettings.RefreshIntervalInSeconds), TimerTick, null, DateTimeOffset.Now!);
        }

        private void TimerTick(DateTimeOffset tick)
        {
            if (this._refreshing)
            {
                return;
            }

            // The continuation clears the flag on success or failure, so one failed refresh does
            // not stop later ticks.
            this._refreshing = true;
            _ = Task.Run(this.RefreshFromCloud).ContinueWith((Task t) => this._refreshing = false);
        }

        private async Task RefreshFromCloud()
        {
            if (!_networkDetector.IsAvailable)
            {
                // Recorded at Information level. The saved file is not touched.
                _healthMetricService.AddHealthMetric(HealthMetrics.OutageSettings.FetchOutageInfoNoNetwork, 1, level: LogEventLevel.Information);
                return; // Don't hit the urls if we don't have network.
            }

            await this.RefreshOutageSettings();
        }

        private async Task RefreshOutageSettings()
        {
            try
            {
                JObject json = null!;
                // A faulted fetch makes t.Result throw, and the catch below handles it. Otherwise
                // json holds the fetched object or null.
                await this.FetchOutageSettings().ContinueWith(t => json = t.Result);

                // FetchOutageSettings may return null, so don't attempt to save it unless we
                // actually get valid data.
                if (json is null)
                {
                    return;
                }

                var newJson = new JObject();
                foreach (var pair in json.Properties())
                {
                    newJson[pair.Name] = pair.Value;
                }

                // SaveOutageSettings does not catch its own errors, so file failures also reach
                // the catch below.
                SaveOutageSettings(newJson);
            }
            catch (Exception ex)
            {
                // Exceptions from fetching or saving end here and never reach the timer or Start.
                _healthMetricService.AddHealthMetric(HealthMetrics.OutageSettings.RefreshOutageInfoFailure, 1);
                _logger.Error(ex, "There was a problem with refreshing the outage settings.");
            }
        }

        private void SaveOutageSettings(JObject settings)
        {
            // FileMode.Create overwrites any previous file, and FileShare.None keeps it locked
            // during the write.
            var outageSettingsFile = Path.Combine(_appInfo.LocalStoragePath, "outage-settings.json");

            using (var fileStream = File.Open(outageSettingsFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
            using (var jsonWriter = new JsonTextWriter(streamWriter))
            {
                jsonWriter.Formatting = Formatting.Indented;

                settings.WriteTo(jsonWriter);
            }

            _logger.Information("updated {settingsName}\n{settings}", "outage-settings.json", settings.ToString());
        }

        private Task<JObject> FetchOutageSettings()
        {
            var url = "https://settings-cdn.example/config/outage-settings.config";
            return MakeHttpRequest(url);
        }

        private Task<JObject> MakeHttpRequest(string url)
        {
            // Each call counts an Attempt before the request, then Failed or Success depending on
            // the status code.
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.OutageSettings.FetchOutageInfoRequest, Pivots.Attempt.Attempt);

            return base.MakeHttpRequest(
                url,
                async response =>
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.OutageSettings.FetchOutageInfoRequest, Pivots.Attempt.Failed);
                        return null;
                    }

                    // Success depends on the status code only. A success status whose body does
                    // not parse counts as Success and also as
                    // OutageSettingsFetchOutageInfoEmptySetting.
                    _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.OutageSettings.FetchOutageInfoRequest, Pivots.Attempt.Success);

                    // Null here means the body could not be read as a JSON object. Returning null
                    // makes RefreshOutageSettings skip saving.
                    var settings = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false);
                    if (settings == null)
                    {
                        _logger.Error("Failed to parse {0} from cloud.", url);
                        _healthMetricService.AddHealthMetric(HealthMetrics.OutageSettings.OutageSettingsFetchOutageInfoEmptySetting, 1);
                        return null;
                    }

                    return settings;
                });
        }
    }
}
