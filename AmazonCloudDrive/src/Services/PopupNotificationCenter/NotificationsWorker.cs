using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workers;
using Newtonsoft.Json.Linq;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    /// <summary>
    /// Fetches the notifications document (NotificationsEndpoint) every
    /// DelighterPollingIntervalInMinutes and hands its This Day and Stories notices
    /// ({"thisDay": ..., "stories": ...}, read by their own converters) to the popup notification
    /// center. An absent document shows nothing; a notice already shown is not shown again.
    /// </summary>
    public class NotificationsWorker : BaseSettingsWorker, IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly IAppSettings _appSettings;
        private readonly INetworkDetector _networkDetector;
        private readonly Mutable<IPopupNotificationCenter> _notificationCenter;
        private IDisposable? _unsubscribeTimer;
        private bool _refreshing;

        public NotificationsWorker(HttpClient client,
            TickTockTimer timer,
            IAppInfo appInfo,
            IAppSettings appSettings,
            IEnvironment env,
            INetworkDetector networkDetector,
            Mutable<IPopupNotificationCenter> notificationCenter,
            ILogger logger
        ) : base(client, appInfo, env, logger)
        {
            Guard.NotNull(client, nameof(client));
            Guard.NotNull(timer, nameof(timer));
            Guard.NotNull(appSettings, nameof(appSettings));
            Guard.NotNull(networkDetector, nameof(networkDetector));
            Guard.NotNull(notificationCenter, nameof(notificationCenter));

            _timer = timer;
            _appSettings = appSettings;
            _networkDetector = networkDetector;
            _notificationCenter = notificationCenter;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.Notifications;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.Notifications;

        public Action<Exception>? UnhandledException { get; set; }

        public Task<bool> Start()
        {
            return RefreshFromCloud().ContinueWith((Task t) =>
            {
                _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromMinutes(_appSettings.DelighterPollingIntervalInMinutes), TimerTick, null, DateTimeOffset.Now);
                return true;
            });
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            _unsubscribeTimer = null;
            return Task.FromResult(true);
        }

        private void TimerTick(DateTimeOffset tick)
        {
            if (_refreshing)
            {
                return;
            }

            _refreshing = true;
            _ = Task.Run(RefreshFromCloud).ContinueWith((Task t) => _refreshing = false);
        }

        private async Task RefreshFromCloud()
        {
            if (!_networkDetector.IsAvailable)
            {
                return;
            }

            var document = await MakeHttpRequest(_appSettings.NotificationsEndpoint, async response =>
                response.IsSuccessStatusCode ? await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false) : null).ConfigureAwait(false);
            if (document == null)
            {
                return;
            }

            try
            {
                var notices = new INotification?[]
                {
                    document["thisDay"]?.Type == JTokenType.Object ? document["thisDay"]!.ToObject<ThisDayNotification>() : null,
                    document["stories"]?.Type == JTokenType.Object ? document["stories"]!.ToObject<StoriesNotification>() : null
                };

                var center = _notificationCenter.TryInvoke();
                foreach (var notice in notices.Where(n => n != null && center != null && center.Notifications.All(shown => shown.Id != n.Id)))
                {
                    center!.Publish(notice!);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read the notifications from {0}.", _appSettings.NotificationsEndpoint);
            }
        }
    }
}
