using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Workers;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Services.CloudDrive.Workers
{
    /// <summary>
    /// Keeps the local copy of the cloud node tree up to date: every CloudDriveGetChangesTimeInSeconds
    /// it reads the changes feed from the stored checkpoint (the whole tree when there is none),
    /// saves the changed nodes and stores the new checkpoint page by page. It is also the
    /// changes service the rest of the app asks for the latest changes and watches for changed nodes.
    /// </summary>
    public class CloudDriveGetChangesWorker : IWorker, ICloudDriveChangesService
    {
        private readonly IAppSettings _appSettings;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly Mutable<ICloudDriveDatabase> _cloudDriveDatabase;
        private readonly Serilog.ILogger _logger;
        private readonly TickTockTimer _timer;
        private readonly IEventService _eventService;
        private bool _startCompleted;

        private readonly Subject<bool> _completed = new Subject<bool>();
        private readonly Subject<long> _changesFound = new Subject<long>();
        private readonly Subject<List<JObject>> _nodesChanged = new Subject<List<JObject>>();
        private readonly BehaviorSubject<bool> _getChangesStuck = new BehaviorSubject<bool>(false);
        private readonly object _passLock = new object();
        private Task<bool> _pass = Task.FromResult(false);
        private IDisposable _unsubscribeTimer;

        public CloudDriveGetChangesWorker(IAppSettings appSettings, ICloudDriveService cloudDriveService, Mutable<ICloudDriveDatabase> cloudDriveDatabase, Serilog.ILogger logger, TickTockTimer timer, IEventService eventService)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _cloudDriveService = cloudDriveService ?? throw new ArgumentNullException(nameof(cloudDriveService));
            _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _timer = timer ?? throw new ArgumentNullException(nameof(timer));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CloudDriveGetChanges;
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.CloudDriveGetChanges;
        public Action<Exception> UnhandledException { get; set; }

        public Task<bool> Start()
        {
            _ = GetLatestChanges();
            _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.CloudDriveGetChangesTimeInSeconds), _ => GetLatestChanges());
            return Task.FromResult(true);
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            return Task.FromResult(true);
        }

        public IObservable<bool> Completed => _completed;

        public IObservable<long> ChangesFound => _changesFound;

        public IObservable<List<JObject>> NodesChanged => _nodesChanged;

        public IObservable<bool> GetChangesStuck => _getChangesStuck;

        public bool IsGettingChanges => !_pass.IsCompleted;

        /// <summary>
        /// One pass over the feed; while a pass runs, callers get that pass. A failed page ends
        /// the pass (false, and the feed counts as stuck), and the next one starts again from the
        /// last stored checkpoint.
        /// </summary>
        public Task<bool> GetLatestChanges()
        {
            lock (_passLock)
            {
                if (_pass.IsCompleted)
                {
                    _pass = Task.Run(GetChanges);
                }

                return _pass;
            }
        }

        /// <summary>
        /// Drops the checkpoint, so the next pass reads the whole tree again.
        /// </summary>
        public void ForceColdBoot()
        {
            var database = _cloudDriveDatabase();
            if (database != null)
            {
                database.GetChangesCheckpoint = null;
            }
        }

        private async Task<bool> GetChanges()
        {
            try
            {
                var cloudDriveDatabase = _cloudDriveDatabase() ?? throw new InvalidOperationException("No signed-in customer's node cache yet.");
                var checkpoint = cloudDriveDatabase.GetChangesCheckpoint;
                var coldBoot = checkpoint == null;
                await _cloudDriveService.GetChanges(checkpoint).ForEachAsync(response =>
                {
                    if (!response.IsSuccessStatusCode || response.Data == null)
                    {
                        throw new AmazonHttpResponseException(response);
                    }

                    if (response.Data.Reset)
                    {
                        // The service asks for the tree to be read again from scratch.
                        cloudDriveDatabase.DeleteAll();
                        coldBoot = true;
                    }

                    var nodes = response.Data.Nodes ?? new List<JObject>();
                    cloudDriveDatabase.SaveNodeChanges(nodes, coldBoot);
                    if (response.Data.Checkpoint != null)
                    {
                        cloudDriveDatabase.GetChangesCheckpoint = response.Data.Checkpoint;
                    }

                    _changesFound.OnNext(nodes.Count);
                    _nodesChanged.OnNext(nodes);

                    if (response.Data.End)
                    {
                        cloudDriveDatabase.LastGetChangesCompleted = DateTimeOffset.Now;
                    }
                }).ConfigureAwait(false);

                _getChangesStuck.OnNext(false);
                _completed.OnNext(true);
                if (!_startCompleted)
                {
                    // The first full pass since the start: the cold boot is over and the uploads can begin.
                    _startCompleted = true;
                    _eventService.Publish(new CloudDriveGetChangesStartCompletedEvent());
                }
                return true;
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Reading the cloud changes failed; the next pass starts from the last checkpoint.");
                _getChangesStuck.OnNext(true);
                return false;
            }
        }
    }
}
