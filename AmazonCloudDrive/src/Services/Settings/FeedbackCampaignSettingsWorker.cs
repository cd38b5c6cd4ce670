/*
 * Periodically downloads the feedback campaign configuration and writes it as indented JSON to
 * feedback-campaign.config in local storage. Start runs one refresh, then subscribes to a timer
 * whose interval comes from a function reading app settings; Stop disposes that subscription. Each
 * tick queues a refresh on the thread pool unless the _refreshing flag shows one still running. A
 * refresh does nothing when the network is unavailable. Otherwise the response is parsed into a
 * JSON object, copied into a new object and saved, with save errors logged rather than thrown.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workers;
using Newtonsoft.Json.Linq;
using Serilog;
using Amazon.Auth.Map;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using Amazon.Diagnostics;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.Settings
{
    public class FeedbackCampaignSettingsWorker : BaseSettingsWorker, IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly IAppInfo _appInfo;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly INetworkDetector _networkDetector;
        /// <summary>
        /// Set by Start. Disposing it ends the periodic ticks, and Stop nulls it so a second Stop
        /// does nothing.
        /// </summary>
        private IDisposable? _unsubscribeTimer;

        /// <summary>
        /// True while a timer-started refresh runs; ticks arriving then return without queuing
        /// another. The refresh Start performs does not set it.
        /// </summary>
        private bool _refreshing;

        public FeedbackCampaignSettingsWorker(HttpClient client, 
            TickTockTimer timer, 
            IAppInfo appInfo,
            IAppSettings appSettings,
            IEnvironment env,
            INetworkDetector networkDetector,
            ILogger logger
        ) : base(client, appInfo, env, logger)
        {
            Guard.NotNull(client, nameof(client));
            Guard.NotNull(timer, nameof(timer));
            Guard.NotNull(appInfo, nameof(appInfo));
            Guard.NotNull(appSettings, nameof(appSettings));
            Guard.NotNull(env, nameof(env));
            Guard.NotNull(networkDetector, nameof(networkDetector));
            Guard.NotNull(logger, nameof(logger));

            _timer = timer;
            _appInfo = appInfo;
            _appSettings = appSettings;
            _networkDetector = networkDetector;
            _logger = logger;
            _refreshing = false;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.FeedbackCampaignSettings;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.FeedbackCampaignSettings;

        public Action<Exception>? UnhandledException { get; set; }

        /// <summary>
        /// ContinueWith runs whether the first refresh succeeded or failed, so the timer is
        /// subscribed in every case. The returned task yields true once that subscription exists.
        /// </summary>
        public Task<bool> Start()
        {
            return RefreshFromCloud()
                .ContinueWith((Task t) =>
                {
                    TimeSpan IntervalTime()
                    {
                        return TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds);
                    }

                    _unsubscribeTimer = _timer.TickEvery(IntervalTime, TimerTick, null, DateTimeOffset.Now!);
                    return true;
                }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.Settings.FeedbackCampaignSettingsWorker::Start()' is null.");
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            _unsubscribeTimer = null;
            return Task.FromResult<bool>(true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.Settings.FeedbackCampaignSettingsWorker::Stop()' is null.");
        }

        private void TimerTick(DateTimeOffset tick)
        {
            if (this._refreshing)
            {
                return;
            }

            // The flag is set before queuing and cleared in a continuation that runs on any
            // outcome, so a failed refresh does not block later ticks.
            this._refreshing = true;
            _ = Task.Run(this.RefreshFromCloud).ContinueWith((Task t) => this._refreshing = false);
        }

        private async Task RefreshFromCloud()
        {
            // The saved file keeps its previous contents while offline.
            if (!_networkDetector.IsAvailable)
            {
                return; // Don't hit the urls if we don't have network.
            }
            
            JObject? allJson = null;
            // If the request task faults, reading t.Result throws inside the continuation and the
            // await rethrows it, so nothing is saved.
            await RefreshCampaignSettings()
                .ContinueWith(t => allJson = t.Result)
                .ConfigureAwait(false);

            // A null result still yields an empty object, so the saved file is replaced with {}
            // whenever no JSON object came back.
            JObject newJson = new JObject();
            if (allJson != null)
            {
                foreach (var pair in allJson.Properties())
                {
                    newJson[pair.Name] = pair.Value;
                }
            }
            SaveSettings(newJson);
        }

        private void SaveSettings(JObject settings)
        {
            try
            {
                // FileMode.Create truncates any existing file, and FileShare.None blocks other
                // opens until the writers are disposed.
                var campaignSettingFile = Path.Combine(_appInfo.LocalStoragePath, "feedback-campaign.config");
                using (var fileStream = File.Open(campaignSettingFile, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
                using (var jsonWriter = new JsonTextWriter(streamWriter))
                {
                    jsonWriter.Formatting = Formatting.Indented;
                    settings.WriteTo(jsonWriter);
                }
                
                _logger.Information("updated {settingsName}\n{settings}", "feedback-campaign.config", settings);
            }
            catch (IOException e)
            {
                _logger.Error(e, "Failed to save settings");
            }
            catch (Exception e)
            {
                // Other exceptions go to the crash log as a background crash and are not rethrown,
                // so a save never fails the refresh.
                App.WriteCrashLog(HealthMetrics.Crash.Background, e);
            }
        }

        private Task<JObject> RefreshCampaignSettings()
        {
            var url = "https://settings-cdn.example/config/feedback-campaign.config";
            // The handler returns null for a non-success status or an unparseable body, and the
            // parsed object otherwise.
            return base.MakeHttpRequest(url, async response =>
                {
                    return await ConvertResponseToJson(response, url);
                });
        }

        private async Task<JObject?> ConvertResponseToJson(HttpResponseMessage response, string url)
        {
            // A non-success status returns null without logging; only a parse failure is logged.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var settings = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false);
            if (settings == null)
            {
                _logger.Error($"Failed to parse " + url + $" from cloud.");
                return null;
            }

            return settings;
        }
    }
}
