/*
 * Runs as a RunLoopWorker that drains a queue of reconciliation requests. RequestScan and Queue
 * add to the locked request list and signal the event. RunLoop takes the requests that are due,
 * runs cloud scans through ScanCloud and folder scans through Scan, and pushes the results into
 * the Changed and NodesChanged subjects. When nothing is due it sleeps until the next periodic
 * reconciliation, the earliest delayed folder scan, or a new signal. ScanNode and
 * PublishImmediateChildren publish straight from the cloud database without going through the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Workers;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Brings the sync folder and the cloud back in line. It runs the queued reconciliation
    /// requests: a folder scan walks a local folder and reports on Changed what differs from the
    /// sync database; a cloud scan reads the nodes changed since the last sync (after the changes
    /// feed when asked) and reports them on NodesChanged. Every SyncReconciliationPollIntervalInSeconds
    /// it queues a cloud scan and a scan of the whole sync folder, so changes the watchers missed
    /// are found.
    /// </summary>
    public class SyncReconciliationWorker : RunLoopWorker, IFolderScannerService, ICloudDriveScannerService
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IFileSystem _fileSystem;
        private readonly ICloudDriveChangesService _changesService;
        private readonly ICustomerSettings _customerSettings;
        /// <summary>
        /// Behind Changed. Subject OnNext delivers synchronously, so subscribers run on the run
        /// loop's thread during a folder scan.
        /// </summary>
        private readonly Subject<PathChange> _changed = new Subject<PathChange>();
        /// <summary>
        /// Behind NodesChanged. It is fed by ScanCloud on the run loop and by ScanNode and
        /// PublishImmediateChildren on their callers' threads.
        /// </summary>
        private readonly Subject<List<Node>> _nodesChanged = new Subject<List<Node>>();
        /// <summary>
        /// Pending requests, guarded by a lock on the list. Contains relies on the requests' own
        /// equality to drop duplicates.
        /// </summary>
        private readonly List<ISyncReconciliationRequest> _requests = new List<ISyncReconciliationRequest>();
        /// <summary>
        /// Signalled when a request is queued or the run loop is cancelled, which wakes RunLoop
        /// from its wait. As an AutoResetEvent, it stays set until one wait consumes it.
        /// </summary>
        private readonly AutoResetEvent _event = new AutoResetEvent(false);

        public SyncReconciliationWorker(IAppSettings appSettings, TickTockTimer timer, ILogger logger, IFilesSyncDatabase filesSyncDatabase, ICloudDriveDatabase cloudDriveDatabase, IFileSystem fileSystem, ICloudDriveChangesService changesService, ICustomerSettings customerSettings)
            : base(appSettings, timer, logger)
        {
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _changesService = changesService ?? throw new ArgumentNullException(nameof(changesService));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.SyncReconciliation;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.SyncReconciliation;

        public override Action<Exception> UnhandledException { get; set; }

        public IObservable<PathChange> Changed => _changed;

        public IObservable<List<Node>> NodesChanged => _nodesChanged;

        /// <summary>
        /// A request for a folder already queued is dropped (requests are equal by path).
        /// </summary>
        public void RequestScan(FolderScanRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            Queue(request);
        }

        /// <summary>
        /// One cloud scan is queued at a time; a second request only widens it.
        /// </summary>
        public void RequestScan(bool getChangesFirst = false, bool checkForNewFolders = true)
        {
            lock (_requests)
            {
                // An existing cloud request is widened in place under the lock. For example, a
                // pending request without ForceGetChanges gains it when a caller asks for changes
                // first. Flags are only ever turned on, never off.
                var queued = _requests.OfType<CloudScanRequest>().FirstOrDefault();
                if (queued != null)
                {
                    queued.ForceGetChanges |= getChangesFirst;
                    queued.CheckForNewFolders |= checkForNewFolders;
                    return;
                }
            }

            // No cloud request is pending, so a new one carries exactly the caller's flags.
            Queue(new CloudScanRequest { ForceGetChanges = getChangesFirst, CheckForNewFolders = checkForNewFolders });
        }

        public void ScanNode(string nodeId)
        {
            // Publishes the node as the cloud database holds it now. An unknown id publishes
            // nothing.
            var node = _cloudDriveDatabase.GetNodeByNodeId(nodeId);
            if (node != null)
            {
                _nodesChanged.OnNext(new List<Node> { node });
            }
        }

        public void PublishImmediateChildren(string nodeId)
        {
            // An empty child list publishes nothing, so subscribers never receive an empty batch
            // from here.
            var children = _cloudDriveDatabase.GetChildNodes(nodeId, status: null);
            if (children.Count > 0)
            {
                _nodesChanged.OnNext(children);
            }
        }

        /// <summary>
        /// Walks the folder of the request when subscribed and completes when done; cancelling
        /// ends the walk early. The files of the folder are always looked at; child folders with
        /// ScanChildren, and their content too with ScanSubFolders. A path without record is a
        /// Create; with FindChanges a file whose size or time differs from its record is a Modify;
        /// with PublishDeletions a record whose path is gone is a Delete.
        /// </summary>
        public IObservable<PathChange> Scan(FolderScanRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            // The walk runs synchronously inside the subscription, so Subscribe returns only after
            // the scan has ended. Because of Disposable.Empty, disposing the subscription cannot
            // stop it; only the token can. File system or database errors end the sequence through
            // OnError.
            return Observable.Create<PathChange>(observer =>
            {
                try
                {
                    ScanFolder(request.Path, request, observer, cancellationToken);
                    observer.OnCompleted();
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                }

                return Disposable.Empty;
            });
        }

        private void ScanFolder(string folder, FolderScanRequest request, IObserver<PathChange> observer, CancellationToken cancellationToken)
        {
            // Entries are materialized into a list because they are used twice: once for creates
            // and modifications, and again below to find deletions.
            var entries = _fileSystem.Enumerate(folder, SearchOption.TopDirectoryOnly, files: true, folders: request.ScanChildren).ToList();
            foreach (var entry in entries)
            {
                // A cancelled walk returns quietly, and Scan then still completes the sequence
                // normally with OnCompleted.
                if (cancellationToken.IsCancellationRequested) return;

                var record = _filesSyncDatabase.GetFileByLocalPath(entry.Path);
                if (record == null)
                {
                    observer.OnNext(new PathChange { ChangeType = ChangeType.Create, Path = entry.Path, TargetType = entry.TargetType });
                }
                else if (request.FindChanges && entry.TargetType == TargetType.File
                         && (entry.Size != record.Size || !entry.ModifiedDate.EqualToSeconds(record.ModifiedDate)))
                {
                    // Only files can be reported as Modify, so a folder with a record produces no
                    // change here. The Modify carries the record's NodeId so the linked cloud node
                    // can be found.
                    observer.OnNext(new PathChange { ChangeType = ChangeType.Modify, NodeId = record.NodeId, Path = entry.Path, TargetType = entry.TargetType });
                }

                // Recursion also happens for a folder just reported as Create, so its whole new
                // subtree is reported too.
                if (entry.TargetType == TargetType.Folder && request.ScanSubFolders)
                {
                    ScanFolder(entry.Path, request, observer, cancellationToken);
                }
            }

            if (!request.PublishDeletions) return;

            // Deletions are checked per folder after its entries. A record is reported only if its
            // path was neither in this listing nor passes a fresh Exists check, so a path created
            // since the listing is not reported as deleted.
            var paths = new HashSet<string>(entries.Select(x => x.Path));
            foreach (var record in _filesSyncDatabase.GetAllByParentPath(folder, excludePending: false))
            {
                if (cancellationToken.IsCancellationRequested) return;

                if (!paths.Contains(record.LocalPath) && !_fileSystem.Exists(record.LocalPath))
                {
                    observer.OnNext(new PathChange { ChangeType = ChangeType.Delete, NodeId = record.NodeId, Path = record.LocalPath, TargetType = record.TargetType });
                }
            }
        }

        private void Queue(ISyncReconciliationRequest request)
        {
            lock (_requests)
            {
                // An equal request already queued is kept. The new one is dropped, and the loop is
                // not woken for it.
                if (_requests.Contains(request)) return;
                _requests.Add(request);
            }

            // Set outside the lock. The event keeps the signal while the loop is busy, so a
            // request queued during a scan is seen on the next turn.
            _event.Set();
        }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            var interval = TimeSpan.FromSeconds(AppSettings.SyncReconciliationPollIntervalInSeconds);
            // Starting at now means the first turn queues the full cloud scan and folder scan at
            // once.
            var nextReconciliation = DateTimeOffset.Now;

            // Cancelling sets the event, so a loop blocked in WaitOne wakes up and sees the token.
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var now = DateTimeOffset.Now;
                    if (now >= nextReconciliation)
                    {
                        // Called with defaults: no changes feed first, and CheckForNewFolders on.
                        // If a cloud request is already queued, it is only widened.
                        RequestScan();
                        // A full-depth scan of the whole sync folder that reports creates,
                        // modifications and deletions.
                        Queue(new FolderScanRequest(_customerSettings.SyncPath) { ScanChildren = true, ScanSubFolders = true, FindChanges = true, PublishDeletions = true });
                        // The next time is counted from this turn's start. With a 300-second
                        // interval, a turn at time t schedules t plus 300, however long the scans
                        // take.
                        nextReconciliation = now + interval;
                    }

                    List<ISyncReconciliationRequest> due;
                    // wakeUp starts at the next periodic time and is pulled earlier by any delayed
                    // folder scan. For example, a scan delayed 30 seconds wins over a
                    // reconciliation due in five minutes.
                    DateTimeOffset wakeUp = nextReconciliation;
                    lock (_requests)
                    {
                        // Delayed folder scans stay queued until their StartTime.
                        due = _requests.Where(x => !(x is FolderScanRequest f) || f.StartTime <= now).ToList();
                        // Due requests leave the queue before they run, so an equal request queued
                        // while they run is a new entry rather than a dropped duplicate.
                        due.ForEach(x => _requests.Remove(x));
                        foreach (var delayed in _requests.OfType<FolderScanRequest>())
                        {
                            wakeUp = delayed.StartTime < wakeUp ? delayed.StartTime : wakeUp;
                        }
                    }

                    foreach (var request in due)
                    {
                        if (cancellationToken.IsCancellationRequested) return;

                        try
                        {
                            // Requests run one at a time in queue order. A cloud scan is not given
                            // the token, so it runs to its end once started.
                            if (request is CloudScanRequest cloudScan)
                            {
                                await ScanCloud(cloudScan).ConfigureAwait(false);
                            }
                            else if (request is FolderScanRequest folderScan)
                            {
                                // Each change found by the walk is pushed to Changed as soon as it
                                // is found.
                                await Scan(folderScan, cancellationToken).ForEachAsync(_changed.OnNext, cancellationToken).ConfigureAwait(false);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation ends the loop. Requests already taken from the queue
                            // are not put back.
                            return;
                        }
                        catch (Exception e)
                        {
                            // Any other failure is logged and the loop moves on to the next
                            // request. The failed request is not queued again.
                            Logger.Warning(e, "Reconciliation request {request} failed", request);
                        }
                    }

                    // The loop waits only when nothing was due. After running requests it checks
                    // again at once, so requests queued meanwhile run without waiting.
                    if (due.Count == 0)
                    {
                        var wait = wakeUp - DateTimeOffset.Now;
                        // A wake time already in the past gives a zero wait, which only polls the
                        // event and returns.
                        _event.WaitOne(wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
                    }
                }
            }
        }

        private async Task ScanCloud(CloudScanRequest request)
        {
            if (request.ForceGetChanges)
            {
                // When asked, the latest changes are fetched and awaited before the database is
                // read.
                await _changesService.GetLatestChanges().ConfigureAwait(false);
            }

            // Reads the nodes changed since the last sync, with CheckForNewFolders passed through.
            // An empty result publishes nothing.
            var nodes = _filesSyncDatabase.GetModifiedNodesAndPopulateNewDownloads(_cloudDriveDatabase, request.CheckForNewFolders);
            if (nodes.Count > 0)
            {
                _nodesChanged.OnNext(nodes);
            }
        }
    }
}
