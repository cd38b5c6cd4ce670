using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.Services.CloudDrive.Workers
{
    /// <summary>
    /// Keeps the local copy of the cloud node tree up to date: every CloudDriveGetChangesTimeInSeconds
    /// it reads the changes feed from the stored checkpoint (the whole tree when there is none),
    /// saves the changed nodes and stores the new checkpoint page by page.
    /// </summary>
    public class CloudDriveGetChangesWorker : IWorker
    {
        private readonly IAppSettings _appSettings;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly Serilog.ILogger _logger;
        private readonly TickTockTimer _timer;
        private readonly IEventService _eventService;

        private long _running;
        private IDisposable _unsubscribeTimer;

        public CloudDriveGetChangesWorker(IAppSettings appSettings, ICloudDriveService cloudDriveService, ICloudDriveDatabase cloudDriveDatabase, Serilog.ILogger logger, TickTockTimer timer, IEventService eventService)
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
            // The first pass done, the sync folder's cold boot and the upload queue may start.
            _ = Task.Run(async () =>
            {
                await GetChanges().ConfigureAwait(false);
                _eventService.Publish(new CloudDriveGetChangesStartCompletedEvent());
            });
            _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.CloudDriveGetChangesTimeInSeconds), _ => GetChanges());
            return Task.FromResult(true);
        }

        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            return Task.FromResult(true);
        }

        /// <summary>
        /// One pass over the feed; a pass still running makes the next tick do nothing. A failed
        /// page ends the pass, and the next one starts again from the last stored checkpoint.
        /// </summary>
        public async Task GetChanges()
        {
            if (!Interlock.TryLock(ref _running))
            {
                return;
            }

            try
            {
                var checkpoint = _cloudDriveDatabase.GetChangesCheckpoint;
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
                        _cloudDriveDatabase.DeleteAll();
                        coldBoot = true;
                    }

                    _cloudDriveDatabase.SaveNodeChanges(response.Data.Nodes, coldBoot);
                    if (response.Data.Checkpoint != null)
                    {
                        _cloudDriveDatabase.GetChangesCheckpoint = response.Data.Checkpoint;
                    }

                    if (response.Data.End)
                    {
                        _cloudDriveDatabase.LastGetChangesCompleted = DateTimeOffset.Now;
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Reading the cloud changes failed; the next pass starts from the last checkpoint.");
            }
            finally
            {
                Interlock.Unlock(ref _running);
            }
        }
    }
}
