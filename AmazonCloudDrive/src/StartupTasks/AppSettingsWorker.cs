/*
 * Keeps a local settings file in step with the cloud. Each refresh fetches five JSON configuration
 * documents at once and merges them in a fixed order, so later, narrower sources override earlier
 * ones. The result is written to app-settings.json and the in-memory settings are reloaded. A
 * periodic timer repeats the refresh and is rebuilt whenever the configured refresh interval
 * changes. Connection limits on ServicePointManager are applied only once per process, after the
 * first refresh attempt made while the network is available.
 */
using Amazon.CloudDrive.Diagnostics;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using static Amazon.CloudDrive.HealthMetrics;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.StartupTasks;

public class AppSettingsWorker : BaseSettingsWorker, IWorker
{
    /// <summary>
    /// Static, so all instances share it: the first instance to refresh with the network available
    /// sets the process-wide connection limits, and no later refresh changes them.
    /// </summary>
    private static bool _servicePointManagerInitialized;

    private readonly TickTockTimer _timer;

    private readonly IAppInfo _appInfo;
    private readonly IAppSettings _appSettings;
    private readonly ILogger _logger;

    private readonly INetworkDetector _networkDetector;

    /// <summary>
    /// True while a timer-started refresh is running, so ticks that arrive in the meantime are
    /// dropped rather than stacked.
    /// </summary>
    private bool _refreshing;

    /// <summary>
    /// Null until the first interval change has produced a timer.
    /// </summary>
    private IDisposable? _unsubscribeTimer;

    private IDisposable _observable;

    public AppSettingsWorker(
        HttpClient client,
        TickTockTimer timer,
        IAppInfo appInfo,
        IAppSettings appSettings,
        IEnvironment env,
        INetworkDetector networkDetector,
        ILogger logger)
        : base(client, appInfo, env, logger)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(timer);
        ArgumentNullException.ThrowIfNull(appInfo);
        ArgumentNullException.ThrowIfNull(appSettings);
        ArgumentNullException.ThrowIfNull(env);
        ArgumentNullException.ThrowIfNull(networkDetector);
        ArgumentNullException.ThrowIfNull(logger);

        _timer = timer;
        _appInfo = appInfo;
        _appSettings = appSettings;
        _networkDetector = networkDetector;
        _logger = logger;

        _refreshing = false;

        // DistinctUntilChanged means a settings reload that leaves the interval the same does not
        // rebuild the timer.
        _observable = _appSettings.Changed
            .Select(settings => settings.SettingsRefreshTimeInSeconds)
            .DistinctUntilChanged()
            .Subscribe(_ => RecreateTimer());
    }

    ~AppSettingsWorker()
    {
        _observable.Dispose();
    }

    public WorkerCrash WorkerCrashMetric => WorkerCrash.AppSettings;

    public WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => WorkerRestartedTooManyTimes.AppSettings;

    public Action<Exception>? UnhandledException { get; set; }

    public Task<bool> Start()
    {
        // ReSharper disable once ConvertClosureToMethodGroup
        return RefreshFromCloud().ContinueWith(_ => true);
    }

    public Task<bool> Stop()
    {
        _unsubscribeTimer?.Dispose();
        return Task.FromResult(true);
    }

    private void RecreateTimer()
    {
        // Disposing the previous tick subscription first keeps at most one active timer.
        _unsubscribeTimer?.Dispose();
        _logger.Information($"Recreate timer with interval: {_appSettings.SettingsRefreshTimeInSeconds} seconds.");

        // The interval is passed as a lambda, so the current setting is read when it is used
        // rather than captured once.
        _unsubscribeTimer = _timer.TickEvery(
            () => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds),
            TimerTick,
            null,
            DateTimeOffset.Now);
    }

    private void TimerTick(DateTimeOffset tick)
    {
        if (_refreshing)
        {
            return;
        }

        _refreshing = true;
        // The continuation runs whether the refresh completed or faulted, so the flag is always
        // cleared.
        Task.Run(RefreshFromCloud)
            .ContinueWith(_ => _refreshing = false);
    }

    private async Task RefreshFromCloud()
    {
        if (!_networkDetector.IsAvailable)
        {
            return;
        }

        await RefreshAppSettings().ConfigureAwait(false);

        // This runs even if RefreshAppSettings logged a failure, so the limits may come from
        // settings that were already loaded.
        if (!_servicePointManagerInitialized)
        {
            _servicePointManagerInitialized = true;
            ServicePointManager.DefaultConnectionLimit = _appSettings.MaxNumberOfConcurrentNetworkConnections;
            ServicePointManager.MaxServicePoints = _appSettings.MaxNumberOfServicePoints;
            ServicePointManager.MaxServicePointIdleTime = _appSettings.MaxIdleTimeOfServicePointsInMilliseconds;
        }
    }

    public async Task RefreshAppSettings()
    {
        try
        {
            JObject? allJson = null;
            JObject? osJson = null;
            JObject? osVersionJson = null;
            JObject? appVersionJson = null;
            JObject? deviceJson = null;

            // All five fetches run concurrently. If any of them faults, reading t.Result rethrows,
            // WhenAll fails, and the catch below logs it, so nothing is saved.
            await Task.WhenAll(
                    RefreshAppAllSettings().ContinueWith(t => allJson = t.Result),
                    RefreshOSModelSettings().ContinueWith(t => osJson = t.Result),
                    RefreshOSModelAndOSVersionSettings().ContinueWith(t => osVersionJson = t.Result),
                    RefreshAppVersionSettings().ContinueWith(t => appVersionJson = t.Result),
                    RefreshAppVersionAndDeviceSerialNumberSettings().ContinueWith(t => deviceJson = t.Result))
                .ConfigureAwait(false);

            // ReSharper disable twice ExpressionIsAlwaysNull
            if (allJson == null && osJson == null && osVersionJson == null && appVersionJson == null &&
                deviceJson == null)
            {
                // When every source failed or returned no object, the existing file is left
                // untouched.
                return;
            }

            // Sources are copied in this order: all, OS model, OS model plus version, app version,
            // then app version plus device. A later source overwrites earlier keys. For example,
            // all = {"A":1,"B":2} and app version = {"B":5} produce {"A":1,"B":5}.
            var json = new JObject();

            // ReSharper disable once ExpressionIsAlwaysNull
            if (allJson != null)
            {
                foreach (var prop in allJson.Properties())
                {
                    json[prop.Name] = prop.Value;
                }
            }

            // ReSharper disable once ExpressionIsAlwaysNull
            if (osJson != null)
            {
                foreach (var prop in osJson.Properties())
                {
                    json[prop.Name] = prop.Value;
                }
            }

            // ReSharper disable once ExpressionIsAlwaysNull
            if (osVersionJson != null)
            {
                foreach (var prop in osVersionJson.Properties())
                {
                    json[prop.Name] = prop.Value;
                }
            }

            // ReSharper disable once ExpressionIsAlwaysNull
            if (appVersionJson != null)
            {
                foreach (var prop in appVersionJson.Properties())
                {
                    json[prop.Name] = prop.Value;
                }
            }

            // ReSharper disable once ExpressionIsAlwaysNull
            if (deviceJson != null)
            {
                foreach (var prop in deviceJson.Properties())
                {
                    json[prop.Name] = prop.Value;
                }
            }

            // A source that failed simply contributes no keys, so a partial merge is still saved.
            SaveAppSettings(json);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "There was a problem with refreshing the app settings.");
        }
    }

    [VirtualWithoutTests]
    public virtual void SaveAppSettings([NotNull] JObject settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // FileMode.Create truncates any existing file, and FileShare.None blocks other readers
        // during the write.
        var file = Path.Combine(_appInfo.LocalStoragePath, "app-settings.json");
        using (var fileStream = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.None))
        using (var sw = new StreamWriter(fileStream, Encoding.UTF8))
        using (var jtw = new JsonTextWriter(sw) { Formatting = Formatting.Indented })
        {
            settings.WriteTo(jtw);
        }

        // Reload runs after the using blocks have flushed and closed the file, so it reads the
        // complete new content. It can also raise Changed, which rebuilds the timer if the
        // interval differs.
        _appSettings.Reload();

        _logger.Information("updated {settingsName}", "app-settings.json");
    }

    public Task<JObject?> RefreshAppAllSettings()
    {
        var url = "https://settings.example/config/all.config";
        return MakeHttpRequest(url);
    }

    public Task<JObject?> RefreshOSModelAndOSVersionSettings()
    {
        var url = GetOSModelAndOSVersionUrl("https://settings.example/config/{0}.config");
        return MakeHttpRequest(url);
    }

    public Task<JObject?> RefreshOSModelSettings()
    {
        var url = GetOSModelUrl("https://settings.example/config/{0}.config");
        return MakeHttpRequest(url);
    }

    public Task<JObject?> RefreshAppVersionAndDeviceSerialNumberSettings()
    {
        var url = GetAppVersionAndDeviceSerialNumber("https://settings.example/config/{0}.config");
        return MakeHttpRequest(url);
    }

    public Task<JObject?> RefreshAppVersionSettings()
    {
        var url = GetAppVersionUrl("https://settings.example/config/{0}.config");
        return MakeHttpRequest(url);
    }

    private Task<JObject?> MakeHttpRequest(string url) =>
        MakeHttpRequest(url, async response =>
        {
            // A non-success status yields null, so that source is skipped in the merge without
            // logging.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var parsedJson = await response.Content.TryReadAsJsonObjectAsync();

            // A body that is not a JSON object is logged and treated the same as a missing source.
            if (parsedJson == null)
            {
                _logger.Error("Failed to parse {0} from cloud.", url);
                return null;
            }

            return parsedJson;
        }, null);
}
