/*
 * Keeps an access token fresh and watches the stored refresh token file. Start fetches a token,
 * schedules the next refresh at 80 percent of its remaining lifetime, subscribes TimerTick to the
 * shared tick stream and arms a file watcher. Each tick renews the token through the auth service
 * once the scheduled date has passed, retrying with a delay up to a configured count. The
 * _refreshing flag, set by Start and by TimerTick, keeps ticks from starting a renewal while one
 * is already running. Renaming, changing or deleting the refresh token file is logged as tampering
 * and signs the customer out if the file is gone.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Worker that owns the refresh schedule and the file watcher; Stop releases the timer
    /// subscription, the watcher and its subscriptions.
    /// </summary>
    public class AccessTokenWorker : IWorker, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IAppSettings _appSettings;
        private readonly IAuthService _service;
        private readonly ICustomerSignOut _signOutHelper;
        private readonly TickTockTimer _timer;
        /// <summary>
        /// Time after which a tick renews the token; set in Start and after each usable renewal,
        /// and set to DateTimeOffset.Now when the first fetch gave no usable token, so the first
        /// tick renews at once.
        /// </summary>
        private DateTimeOffset _nextAccessTokenRefreshDate;
        /// <summary>
        /// Full path of the file named "amzp-rt" under the app's local storage folder; only this
        /// file is watched.
        /// </summary>
        private readonly string _refreshTokenFilePath;
        private FileSystemWatcher? _refreshTokenWatcher;
        private IDisposable? _refreshTokenTamperSubscription;
        private IDisposable? _refreshTokenWatcherErrorSubscription;
        /// <summary>
        /// True while a fetch or renewal is in flight; TimerTick returns immediately while it is
        /// set.
        /// </summary>
        private bool _refreshing;
        private IDisposable? _unsubscribeTimer;

        public AccessTokenWorker 
            ( [JetBrains.Annotations.NotNull] IAuthService service
            , [JetBrains.Annotations.NotNull] IAppSettings appSettings
            , [JetBrains.Annotations.NotNull] ILogger logger
            , [JetBrains.Annotations.NotNull] ICustomerSignOut signOutHelper
            , [JetBrains.Annotations.NotNull] IAppInfo appInfo
            , [JetBrains.Annotations.NotNull] TickTockTimer timer
            )
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _signOutHelper = signOutHelper ?? throw new ArgumentNullException(nameof(signOutHelper));
            if (appInfo == null)
                throw new ArgumentNullException(nameof(appInfo));
            _timer = timer ?? throw new ArgumentNullException(nameof(timer));
            // The watcher later splits this path back into its folder and file name.
            _refreshTokenFilePath = Path.Combine(appInfo.LocalStoragePath, "amzp-rt");
        }

        /// <inheritdoc />
        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.AccessToken;

        /// <inheritdoc />
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.AccessToken;

        /// <inheritdoc />
        public Action<Exception>? UnhandledException { get; set; }

        /// <summary>
        /// Start a task which will get access tokens from the service and watch access token expiry
        /// </summary>
        public async Task<bool> Start()
        {
            // Set before subscribing so any tick arriving during the initial fetch is ignored.
            _refreshing = true;
            _unsubscribeTimer = _timer.Tick.Subscribe(TimerTick);
            
            // A faulted fetch is turned into an empty AmazonAccessToken, which IsAccessTokenUsable
            // rejects, so a failure here schedules an immediate renewal instead of throwing out of
            // Start.
            var accessToken = await _service.GetAccessTokenAsync()
                .ContinueWith(t =>
                {
                    _refreshing = false;
                    if (t.IsFaulted)
                        return new AmazonAccessToken();

                    return t.Result;
                }).ConfigureAwait(false);

            

            // Example: a token expiring 60 minutes from now gives a refresh date 48 minutes from
            // now.
            _nextAccessTokenRefreshDate = IsAccessTokenUsable(accessToken)
                ? Get80PercentOfExpiration(DateTimeOffset.Now, accessToken.Expiration)
                : DateTimeOffset.Now;

            // Runs one tick right away so a token that was unusable is renewed without waiting for
            // the timer.
            TimerTick(DateTimeOffset.Now);        
            SetupRefreshTokenWatcher();
            return true;
        }

        /// <summary>
        /// Disposes any earlier watcher and subscriptions before building new ones, so it can be
        /// called again from the watcher's own Error event to rebuild after a failure.
        /// </summary>
        private void SetupRefreshTokenWatcher()
        {
            if (_refreshTokenWatcher != null)
            {
                _refreshTokenWatcher.Dispose();
            }
            if (_refreshTokenTamperSubscription != null)
                _refreshTokenTamperSubscription.Dispose();

            if (_refreshTokenWatcherErrorSubscription != null)
                _refreshTokenWatcherErrorSubscription.Dispose();

#pragma warning disable CA1416 // Platform compatibility
            _refreshTokenWatcher = new FileSystemWatcher
            {
                Path = Path.GetDirectoryName(_refreshTokenFilePath),
                Filter = Path.GetFileName(_refreshTokenFilePath)
            };
#pragma warning restore CA1416 // Platform compatibility

            // Rename, change and delete events are merged into one stream handled by
            // OnRefreshTokenTampered.
            var fileTamperedEvents = Observable
                .FromEventPattern<RenamedEventHandler, FileSystemEventArgs>(h => _refreshTokenWatcher.Renamed += h,
                    h => _refreshTokenWatcher.Renamed -= h)
                .Select(x => x.EventArgs);
            var fileOrFolderChanged = Observable
                .FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(h => _refreshTokenWatcher.Changed += h,
                    h => _refreshTokenWatcher.Changed -= h)
                .Select(x => x.EventArgs);
            var fileOrFolderDeleted = Observable
                .FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(h => _refreshTokenWatcher.Deleted += h,
                    h => _refreshTokenWatcher.Deleted -= h)
                .Select(x => x.EventArgs);
            _refreshTokenTamperSubscription = Observable.Merge(fileTamperedEvents, fileOrFolderChanged, fileOrFolderDeleted)
                .Subscribe(OnRefreshTokenTampered);

            // An error on the watcher tears it down and rebuilds it by calling this method again.
            _refreshTokenWatcherErrorSubscription = Observable
                .FromEventPattern<ErrorEventHandler, ErrorEventArgs>(h => _refreshTokenWatcher.Error += h,
                    h => _refreshTokenWatcher.Error -= h)
                .Subscribe(e => SetupRefreshTokenWatcher());
            // Events are raised only from this point, after all handlers are attached.
            _refreshTokenWatcher.EnableRaisingEvents = true;
        }

        private void OnRefreshTokenTampered(FileSystemEventArgs args)
        {
            _logger.Error("Refresh token tampering detected (" + args.ChangeType + ")");
            // For a rename, FullPath holds the new path, so the renamed copy is deleted there.
            if (args.ChangeType == WatcherChangeTypes.Renamed)
            {
                if (File.Exists(args.FullPath))
                {
                    File.Delete(args.FullPath);
                }
            }

            // Sign-out happens only when the token file no longer exists at its expected path; a
            // change that leaves it in place is only logged.
            if (!File.Exists(_refreshTokenFilePath))
                _signOutHelper.SignOut(true);
        }

        /// <summary>
        ///     Stop this worker
        /// </summary>
        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            _refreshTokenWatcher?.Dispose();
            _refreshTokenTamperSubscription?.Dispose();
            _refreshTokenWatcherErrorSubscription?.Dispose();
            // Clearing the fields lets SetupRefreshTokenWatcher skip disposing them again on a
            // later Start.
            _refreshTokenWatcher = null;
            _refreshTokenTamperSubscription = null;
            _refreshTokenWatcherErrorSubscription = null;
            return Task.FromResult(true);
        }

        /// <summary>
        /// A token counts as usable only if it is non-null, has a value and is not expired.
        /// </summary>
        private static bool IsAccessTokenUsable([NotNullWhen(true)] AmazonAccessToken? accessToken)
        {
            return accessToken is not null
                && accessToken.HasValue
                && !accessToken.IsExpired;
        }

        /// <summary>
        /// Runs as async void from the tick stream, so exceptions are caught here and logged rather
        /// than propagated.
        /// </summary>
        private async void TimerTick(DateTimeOffset tick)
        {
            if (_refreshing)
            {
                // Don't refresh token if we are already working on it
                return;
            }
            try
            {
                // With AccessTokenMaxRetries of zero the loop never runs and the fatal failure is
                // logged immediately.
                var maxRetries = _appSettings.AccessTokenMaxRetries;
                var timeBetweenRetries = TimeSpan.FromSeconds(_appSettings.AccessTokenTimeBetweenRetriesInSeconds);

                for (var attempt = 0; attempt < maxRetries; attempt++)
                {
                    // The check repeats every pass: a usable token moves the date forward, so the
                    // next pass returns here and skips the fatal log.
                    if (tick < _nextAccessTokenRefreshDate)
                    {
                        // Token does not need to be refreshed yet. No need staying in the loop, abandon
                        return;
                    }

                    // Set once a renewal is actually needed, so ticks that arrive during the delay
                    // or the call are dropped.
                    _refreshing = true;

                    // Example: with 3 retries and 10 seconds between them, attempts start at 0, 10
                    // and 20 seconds plus the time each call takes.
                    if (attempt > 0)
                    {
                        // First attempt is to just to try refreshing, on subsequent attempt it means
                        // the first one failed.

                        // Slow things down so we don't hammer the API
                        await Task.Delay(timeBetweenRetries).ConfigureAwait(false);

                        _logger.Warning("Trying to refresh access token, try {0}/{1}", attempt + 1, maxRetries);
                    }

                    var accessToken = await _service.RenewAccessTokenAsync().ConfigureAwait(false);

                    // An unusable result leaves the date unchanged, so the loop tries again.
                    if (IsAccessTokenUsable(accessToken))
                    {
                        // Schedules from this tick's time; Get80PercentOfExpiration counts the 80
                        // percent forward from the current clock.
                        _nextAccessTokenRefreshDate = Get80PercentOfExpiration(tick, accessToken.Expiration);

                        _logger.Information("Next access token refresh will happen after {0}",
                            _nextAccessTokenRefreshDate);
                    }
                }

                // Reached only when the loop ends without returning; the health metric records the
                // fatal refresh failure with a count of 1.
                _logger.Fatal("Failed to refresh access token {0} times.", maxRetries);
                App.AddHealthMetric(HealthMetrics.Fatal.RefreshAccessToken, 1, null, LogEventLevel.Information);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to refresh access token.");
            }
            finally
            {
                // Cleared whether the loop returned early, finished or threw, so the next tick can
                // try again; the early return above the try skips this because another refresh
                // owns the flag.
                _refreshing = false;
            }
        }

        /// <summary>
        ///     Tokens often take up to 60 seconds to come into effect. e.g. they&rsquo;re issued for e.g. 1 hour, but not
        ///     valid for the next 60 seconds. We will get 80 percentage of the access token validity
        /// </summary>
        /// <returns>Returns 80 percent of the time between signalTime and expiration</returns>
        private static DateTimeOffset Get80PercentOfExpiration(DateTimeOffset signalTime, DateTimeOffset expiration)
        {
            // The span is measured from signalTime but added to DateTimeOffset.Now, so time spent
            // since signalTime is not subtracted.
            var timeDiff = expiration - signalTime;
            // Example: signalTime 12:00 and expiration 13:00 give 60 minutes, 48 after scaling; an
            // expiration already past gives a negative span and a date in the past, so the next
            // tick renews.
            var eightyPercentMs = timeDiff.TotalMilliseconds * 0.8;

            return DateTimeOffset.Now.AddMilliseconds(eightyPercentMs);
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed subscriptions are released, and only when called from Dispose(): the timer
        /// subscription and both watcher subscriptions.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            _refreshTokenTamperSubscription?.Dispose();
            _refreshTokenWatcherErrorSubscription?.Dispose();
            _unsubscribeTimer?.Dispose();
        }

        #endregion
    }
}
