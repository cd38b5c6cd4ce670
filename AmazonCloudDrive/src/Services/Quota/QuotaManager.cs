/*
 * Keeps per-path quota reservations so that uploads running at the same time cannot together claim
 * more than the account's available space, and frees them as uploads finish. TryReserveQuota
 * admits an upload only if its size plus the running reserved total fits within Available.
 * Transfer events drive release: a terminal status other than Completed frees the reservation at
 * once. A completed upload stays reserved and is queued until a new usage calculation arrives, and
 * each new LastUsageInfoCalculated value drains that queue. A refresh loop updates the account
 * info at startup and then on a timer. Start wires the subscriptions and the loop; Stop disposes
 * them and resets the container so Start can run again.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Workers;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Services.Quota
{
    /// <summary>
    /// Reserves quota for uploads and releases it once the upload is done
    /// </summary>
    public class QuotaManager : IQuotaManager, IWorker
    {
        #region Properties

        /// <summary>
        /// Guards _quotaReservations and _currentTotalReserved. TryReleaseQuota takes _queueLock
        /// while holding this lock, so never take this lock while holding _queueLock, or the two
        /// paths can deadlock.
        /// </summary>
        private readonly object _reservationsLock;
        private readonly object _queueLock;
        private Dictionary<string, QuotaReservation> _quotaReservations;
        /// <summary>
        /// Kept equal to the sum of SizeReserved over _quotaReservations; every add and remove
        /// adjusts both under _reservationsLock.
        /// </summary>
        private long _currentTotalReserved;
        private IObservable<ITransferEvent> _transferEvents;
        /// <summary>
        /// Paths of completed uploads whose reservation still counts against the total until a
        /// usage refresh drains them; guarded by _queueLock.
        /// </summary>
        private Queue<string> _pendingQuotaReleases;
        private readonly TickTockTimer _timer;
        private readonly ISchedulers _schedulers;
        private readonly IAccountInfo _accountInfo;
        private readonly IAccountService _accountService;
        private readonly IAppSettings _appSettings;
        private IDisposable _timerSubscription;
        private CompositeDisposable _disposables;

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.Quota;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.Quota;

        public Action<Exception> UnhandledException { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Setup QuotaManager
        /// </summary>
        public QuotaManager(IObservable<ITransferEvent> transferEvents,
                            ISchedulers schedulers,
                            IAccountInfo accountInfo,
                            IAppSettings appSettings,
                            IAccountService accountService,
                            TickTockTimer timer)
        {
            _reservationsLock = new object();
            _queueLock = new object();
            _transferEvents = transferEvents ?? throw new ArgumentNullException(nameof(transferEvents));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            _accountInfo = accountInfo ?? throw new ArgumentNullException(nameof(accountInfo));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _timer = timer ?? throw new ArgumentNullException(nameof(timer));
            _quotaReservations = new Dictionary<string, QuotaReservation>();
            _currentTotalReserved = 0;
            _disposables = new CompositeDisposable();
            _pendingQuotaReleases = new Queue<string>();
        }

        #endregion Constructor

        #region Worker

        /// <summary>
        /// Wire up the transfer events and start refreshing the quota usage
        /// </summary>
        public Task<bool> Start()
        {
            WireEvents();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Stop the refresh timer and the event subscriptions
        /// </summary>
        public Task<bool> Stop()
        {
            // Both the timer and the subscriptions are disposed, and a fresh CompositeDisposable
            // replaces the old one, so a later Start wires into a live container.
            _timerSubscription?.Dispose();
            _timerSubscription = null;
            _disposables?.Dispose();
            _disposables = new CompositeDisposable();
            return Task.FromResult(true);
        }

        #endregion Worker

        #region Quota

        /// <summary>
        /// Try to reserve quota for the file at the given path
        /// </summary>
        public bool TryReserveQuota(long size, string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // A blank but non-null path is admitted without reserving anything, so it never counts
            // against the total.
            if (string.IsNullOrWhiteSpace(path))
            {
                return true;
            }

            try
            {
                lock (_reservationsLock)
                {
                    // The path has already been reserved
                    if (_quotaReservations.ContainsKey(path))
                    {
                        // A second request for the same path succeeds without adding its size
                        // again, whatever size is passed.
                        return true;
                    }

                    // Not enough available space
                    if (size + _currentTotalReserved > _accountInfo.Available)
                    {
                        App.AddHealthMetric(HealthMetrics.QuotaManager.UploadLimitedByQuotaManager, 1, null, LogEventLevel.Information);
                        return false;
                    }

                    var reservation = new QuotaReservation(path, size);
                    _quotaReservations.Add(path, reservation);
                    _currentTotalReserved += size;
                    App.AddHealthMetric(HealthMetrics.QuotaManager.QuotaReservationSucceeded, 1, null, LogEventLevel.Information);
                }
            }
            catch (Exception ex)
            {
                App.AddHealthMetric(HealthMetrics.QuotaManager.QuotaReservationException, 1, null, LogEventLevel.Information);
                // After an exception the method falls through to return true, so the upload goes
                // ahead without a reservation.
                App.WriteCrashLog(HealthMetrics.Crash.QuotaManager, ex, null, null);
            }

            return true;
        }

        /// <summary>
        /// Release the quota of a completed upload, or queue it until the usage info has been refreshed
        /// </summary>
        private void TryReleaseQuota(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            try
            {
                lock (_reservationsLock)
                {
                    if (!_quotaReservations.ContainsKey(path))
                    {
                        return;
                    }

                    var reservation = _quotaReservations[path];
                    // Stamps the completion time as now; a repeated Completed event for the same
                    // path overwrites the earlier stamp.
                    reservation.MarkUploadCompleted();

                    if (reservation.UploadCompletedAt.HasValue && ShouldReleaseBasedOnTiming(reservation.UploadCompletedAt.Value))
                    {
                        // ReleaseQuota takes _reservationsLock again; C# lock is re-entrant on the
                        // same thread, so this nested call does not block.
                        ReleaseQuota(reservation.Path);
                        return;
                    }

                    // The reservation stays in the dictionary while queued, so its size keeps
                    // reducing the space that new uploads can claim.
                    lock (_queueLock)
                    {
                        _pendingQuotaReleases.Enqueue(path);
                        App.AddHealthMetric(HealthMetrics.QuotaManager.QuotaReleaseEnqueued, 1, null, LogEventLevel.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                App.AddHealthMetric(HealthMetrics.QuotaManager.QuotaReleaseException, 1, null, LogEventLevel.Information);
                App.WriteCrashLog(HealthMetrics.Crash.QuotaManager, ex, null, null);
            }
        }

        /// <summary>
        /// The quota can be released once the usage info was calculated after the upload completed
        /// </summary>
        private bool ShouldReleaseBasedOnTiming(DateTimeOffset uploadCompletedAt)
        {
            var lastCalculated = _accountInfo.LastUsageInfoCalculated;
            if (!lastCalculated.HasValue)
            {
                return false;
            }

            // Release is allowed only if the last usage calculation is at or after the completion
            // time; with no calculation yet, the release waits.
            return lastCalculated.Value >= uploadCompletedAt;
        }

        /// <summary>
        /// Release all queued quotas
        /// </summary>
        private void ProcessPendingQuotaReleases()
        {
            try
            {
                // Paths are copied out under _queueLock and released after it is dropped, so this
                // method never holds _queueLock while ReleaseQuota takes _reservationsLock.
                var paths = new List<string>();
                lock (_queueLock)
                {
                    while (_pendingQuotaReleases.Count > 0)
                    {
                        paths.Add(_pendingQuotaReleases.Dequeue());
                        App.AddHealthMetric(HealthMetrics.QuotaManager.QuotaReleaseDequeued, 1, null, LogEventLevel.Information);
                    }
                }

                foreach (var path in paths)
                {
                    // Every queued path is released here without rechecking its completion time
                    // against the calculation time.
                    ReleaseQuota(path);
                }
            }
            catch (Exception ex)
            {
                App.AddHealthMetric(HealthMetrics.QuotaManager.ProcessPendingQuotaReleasesException, 1, null, LogEventLevel.Information);
                App.WriteCrashLog(HealthMetrics.Crash.QuotaManager, ex, null, null);
            }
        }

        /// <summary>
        /// Remove the reservation of the given path
        /// </summary>
        private void ReleaseQuota(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            lock (_reservationsLock)
            {
                if (!_quotaReservations.ContainsKey(path))
                {
                    return;
                }

                var reservation = _quotaReservations[path];
                _currentTotalReserved -= reservation.SizeReserved;
                _quotaReservations.Remove(path);
                App.AddHealthMetric(HealthMetrics.QuotaManager.QuotaReleaseSucceeded, 1, null, LogEventLevel.Information);
            }
        }

        #endregion Quota

        #region Events

        private void WireEvents()
        {
            // Failed uploads release their quota right away, completed ones wait for the usage refresh
            _transferEvents
                .OfType<UploadStatusEvent>()
                .Where(e => e.Status >= TransferStatus.Completed)
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    // Only statuses ordered at or after Completed reach here; any of them other
                    // than Completed itself frees the reservation immediately.
                    if (e.Status != TransferStatus.Completed)
                    {
                        ReleaseQuota(e.Path);
                        return;
                    }

                    TryReleaseQuota(e.Path);
                })
                .WithScope(_disposables);

            // Each reported value of LastUsageInfoCalculated that is not null drains the pending
            // queue on the task pool.
            _accountInfo
                .ObservableForPropertyValue(x => x.LastUsageInfoCalculated)
                .Where(lastCalculated => lastCalculated.HasValue)
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(_ => ProcessPendingQuotaReleases())
                .WithScope(_disposables);

            // Not awaited, so Start returns at once while the first refresh and the initial delay
            // run in the background.
            _ = StartQuotaRefreshWorker();
        }

        #endregion Events

        #region Refresh

        private async Task StartQuotaRefreshWorker()
        {
            // The current container is captured so that a Stop during the delay below is detected:
            // Stop disposes this instance and swaps in a new one, which the field would show
            // instead.
            var disposables = _disposables;

            await RefreshQuotaUsageAsync();

            var initialDelay = CalculateInitialDelay();
            await Task.Delay(initialDelay);

            if (disposables.IsDisposed)
            {
                return;
            }

            // Each tick starts a refresh without awaiting it, so a slow refresh does not hold back
            // the next tick.
            var subscription = _timer.TickEvery(
                () => TimeSpan.FromSeconds(_appSettings.QuotaManagerRefreshIntervalInSeconds),
                dto => { _ = RefreshQuotaUsageAsync(); },
                null,
                null);
            _timerSubscription = subscription;
            // Adding the subscription to the captured container means a later Stop disposes it
            // through both references.
            disposables.Add(subscription);
        }

        /// <summary>
        /// Delay until shortly after the next expected usage refresh, at most one refresh interval
        /// </summary>
        private TimeSpan CalculateInitialDelay()
        {
            var lastCalculated = _accountInfo.LastUsageInfoCalculated;
            if (!lastCalculated.HasValue)
            {
                return TimeSpan.Zero;
            }

            var intervalInSeconds = _appSettings.QuotaManagerRefreshIntervalInSeconds;
            // The extra 5 seconds aims just past the next expected recalculation. Example:
            // interval 300 and last calculated 100 s ago gives next refresh = last + 305, so the
            // delay is 205 s. If it was calculated 400 s ago, the delay is negative and becomes
            // zero.
            var nextRefresh = lastCalculated.Value.AddSeconds(intervalInSeconds).AddSeconds(5);
            var delay = nextRefresh - DateTimeOffset.Now;
            if (delay <= TimeSpan.Zero)
            {
                return TimeSpan.Zero;
            }

            var maxDelay = TimeSpan.FromSeconds(intervalInSeconds);
            // Caps the wait at one interval. Example: if the calculation time lies 10 s ahead of
            // the local clock, the raw delay of 315 s becomes 300 s.
            if (delay > maxDelay)
            {
                return maxDelay;
            }

            return delay;
        }

        private async Task RefreshQuotaUsageAsync()
        {
            // Every exception is caught and logged, so the fire-and-forget callers never leave a
            // faulted task behind.
            try
            {
                await _accountService.UpdateAccountInfo();
                App.AddHealthMetric(HealthMetrics.QuotaManager.QuotaUsageRefreshSucceeded, 1, null, LogEventLevel.Information);
            }
            catch (Exception ex)
            {
                App.AddHealthMetric(HealthMetrics.QuotaManager.QuotaUsageRefreshException, 1, null, LogEventLevel.Information);
                App.WriteCrashLog(HealthMetrics.Crash.QuotaManager, ex, null, null);
            }
        }

        #endregion Refresh
    }

    /// <summary>
    /// Quota reserved for a single file
    /// </summary>
    public class QuotaReservation
    {
        public QuotaReservation()
        {
        }

        /// <summary>
        /// SizeToReserve is stored as given, with no range check; a null Path is rejected.
        /// </summary>
        public QuotaReservation(string Path, long SizeToReserve)
        {
            this.Path = Path ?? throw new ArgumentNullException(nameof(Path));
            SizeReserved = SizeToReserve;
        }

        public string Path { get; set; }

        public long SizeReserved { get; set; }

        public DateTimeOffset? UploadCompletedAt { get; set; }

        /// <summary>
        /// Uses local DateTimeOffset.Now; ShouldReleaseBasedOnTiming compares this value with
        /// LastUsageInfoCalculated.
        /// </summary>
        public void MarkUploadCompleted()
        {
            UploadCompletedAt = DateTimeOffset.Now;
        }
    }
}
