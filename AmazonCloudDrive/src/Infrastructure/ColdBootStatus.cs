/*
 * Tracks how far the first full sync of the account has progressed by following app status: while
 * the status reports cold booting, progress is recomputed as the local database node count divided
 * by a total fetched from the cloud service, clamped to 0..1. StartObservingColdBoot starts a
 * background fetch of that total and subscribes to status changes; each cold-boot notification
 * replaces a subscription to node-change batches that calls OnChangesReceived.
 * _fetchingTotalNodesLock is held while the total is being fetched, and no progress is reported
 * during that time. Stop marks the state Complete, sets progress to 1 and disposes both
 * subscriptions.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using NullGuard;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.Infrastructure
{
    public class ColdBootStatus : ReactiveLiteObject, IColdBootStatus
    {
        private readonly object _progressUpdateLock;
        private readonly IAppStatus _appStatus;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly ISchedulers _schedulers;
        private readonly ICloudDriveChangesService _cloudDriveChangesService;

        private IDisposable _coldBootingSubscription;
        private IDisposable _progressUpdateSubscription;

        private long _fetchingTotalNodesLock;
        private int _totalNodes;
        private double _progress;
        private ColdBootState _coldBootState;

        public ColdBootStatus(IAppStatus appStatus, ICloudDriveService cloudDriveService, ICloudDriveDatabase cloudDriveDatabase, ICloudDriveChangesService cloudDriveChangesService, ISchedulers schedulers)
        {
            _progressUpdateLock = new object();
            _appStatus = appStatus;
            _cloudDriveService = cloudDriveService;
            _cloudDriveDatabase = cloudDriveDatabase;
            _cloudDriveChangesService = cloudDriveChangesService;
            _schedulers = schedulers;
        }

        public void StartObservingColdBoot()
        {
            // Disposing earlier subscriptions first means a repeated call does not leave old ones
            // running.
            _coldBootingSubscription?.Dispose();
            _progressUpdateSubscription?.Dispose();

            // A fetch error is only logged, and the continuation releases the fetch lock, so a
            // failed fetch does not keep progress reporting blocked.
            Task _unusedTask = Task.Run(UpdateTotalNodes).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    App.Logger.Error(t.Exception, "Failed to get total nodes in customer's account to calculate ColdBoot's progress");
                }
                Interlock.Unlock(ref _fetchingTotalNodesLock);
            });

            // Each status change sets ColdBootState; a cold-boot notification replaces the
            // progress subscription, and any other notification stops tracking.
            _coldBootingSubscription = _appStatus.Changed.ObserveOn(_schedulers.TaskpoolScheduler).Subscribe(s =>
            {
                this.ColdBootState = s.IsColdBooting ? ColdBootState.InProgress : ColdBootState.Complete;
                if (s.IsColdBooting)
                {
                    // The old subscription is disposed first so that repeated cold-boot
                    // notifications do not stack up subscriptions.
                    _progressUpdateSubscription?.Dispose();
                    // Rx time-based Buffer emits every two seconds even when a window is empty, so
                    // progress is recomputed on that cadence for as long as this subscription is
                    // alive.
                    _progressUpdateSubscription = _cloudDriveChangesService.NodesChanged.Where(nodes => nodes.Count > 0).Buffer(TimeSpan.FromSeconds(2)).ObserveOn(_schedulers.TaskpoolScheduler).Subscribe(_ =>
                    {
                        OnChangesReceived();
                    });
                }
                else
                {
                    Stop();
                }
            });
        }

        public double ProgressValue
        {
            get => _progress;
            private set => this.RaiseAndSetIfChanged(ref _progress, value);
        }

        public ColdBootState ColdBootState
        {
            get => _coldBootState;
            private set => this.RaiseAndSetIfChanged(ref _coldBootState, value);
        }

        /// <summary>
        /// Stop also disposes the app-status subscription, so later cold-boot notifications are
        /// ignored until StartObservingColdBoot is called again.
        /// </summary>
        private void Stop()
        {
            ColdBootState = ColdBootState.Complete;
            lock (_progressUpdateLock)
            {
                ProgressValue = 1;
            }
            _coldBootingSubscription?.Dispose();
            _progressUpdateSubscription?.Dispose();
            _progressUpdateSubscription = null;
        }

        private void OnChangesReceived()
        {
            if (Interlock.IsLocked(ref _fetchingTotalNodesLock))
            {
                App.Logger.Debug("No progress to report till we have total nodes.");
                return;
            }

            // A zero total would divide by zero, so tracking ends as Complete with progress 1.
            if (_totalNodes == 0)
            {
                Stop();
                return;
            }
            lock (_progressUpdateLock)
            {
                // For example, 250 local nodes out of a total of 1000 gives 0.25, and 1200 out of
                // 1000 is clamped to 1.
                ProgressValue = Math.Max(Math.Min((double)_cloudDriveDatabase.GetNodesCount() / _totalNodes, 1), 0);
            }
        }
        /// <summary>
        /// TryLock lets only one fetch run at a time; _totalNodes is set to the number of items in
        /// the response data.
        /// </summary>
        private async Task UpdateTotalNodes()
        {
            if (!Interlock.TryLock(ref _fetchingTotalNodesLock))
            {
                return;
            }
            try
            {
                var response = await _cloudDriveService.ListNodes(limit: 1).ConfigureAwait(false);
                _totalNodes = response.Data.Count;
            }
            finally
            {
                Interlock.Unlock(ref _fetchingTotalNodesLock);
            }
        }

        /// <summary>
        /// Disposal runs Stop, which publishes the Complete state and full progress before the
        /// subscriptions are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Stop();
            base.Dispose(disposing);
        }
    }
}
