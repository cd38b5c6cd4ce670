using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Amazon.CloudDrive.Workers;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Watches the sync folder while it runs and turns every change into an operation: what the
    /// file system watcher reports (created, changed, renamed or deleted paths), what the file and
    /// folder scanners find, and the cloud nodes the cloud scanner reports. Each change is given to
    /// the resolver with its record and nodes, one at a time, and the operation is published on
    /// OperationFound for the SyncWorker.
    /// </summary>
    public class SyncWatcherWorker : RunLoopWorker, ISyncWatcherService
    {
        private readonly IFolderScannerService _folderScanner;
        private readonly IFileScannerService _fileScanner;
        private readonly ICloudDriveScannerService _cloudScanner;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IFileSystem _fileSystem;
        private readonly IResolver _resolver;
        private readonly ICustomerSettings _customerSettings;
        private readonly IFilesSyncMetadata _metadata;
        private readonly Subject<Operation> _operationFound = new Subject<Operation>();

        public SyncWatcherWorker(IAppSettings appSettings, TickTockTimer timer, ILogger logger, IFolderScannerService folderScanner, IFileScannerService fileScanner, ICloudDriveScannerService cloudScanner, IFilesSyncDatabase filesSyncDatabase, ICloudDriveDatabase cloudDriveDatabase, IFileSystem fileSystem, IResolver resolver, ICustomerSettings customerSettings, IFilesSyncMetadata metadata)
            : base(appSettings, timer, logger)
        {
            _folderScanner = folderScanner;
            _fileScanner = fileScanner;
            _cloudScanner = cloudScanner;
            _filesSyncDatabase = filesSyncDatabase;
            _cloudDriveDatabase = cloudDriveDatabase;
            _fileSystem = fileSystem;
            _resolver = resolver;
            _customerSettings = customerSettings;
            _metadata = metadata;
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.SyncWatcher;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.SyncWatcher;

        public override Action<Exception> UnhandledException { get; set; }

        public IObservable<Operation> OperationFound => _operationFound;

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            var syncPath = _customerSettings.SyncPath;
            // Names only: on Linux a change filter also tells of attribute changes, and the sync
            // metadata the app writes on each file would come back as a change of it (the
            // scanners find changed contents).
            using var watcher = new FileSystemWatcher(syncPath) { IncludeSubdirectories = true, NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName };
            var watched = Observable.Create<FileSystemEvent>(observer =>
            {
                FileSystemEventHandler onChange = (_, e) => observer.OnNext(WatcherEvent(e.FullPath, e.ChangeType == WatcherChangeTypes.Created ? ChangeType.Create
                    : e.ChangeType == WatcherChangeTypes.Deleted ? ChangeType.Delete : ChangeType.Modify));
                RenamedEventHandler onRename = (_, e) =>
                {
                    // Like FSEvents, a rename is told for the old path and for the new one.
                    observer.OnNext(WatcherEvent(e.OldFullPath, ChangeType.Rename));
                    observer.OnNext(WatcherEvent(e.FullPath, ChangeType.Rename));
                };
                watcher.Created += onChange;
                watcher.Changed += onChange;
                watcher.Deleted += onChange;
                watcher.Renamed += onRename;
                watcher.EnableRaisingEvents = true;
                return () => watcher.EnableRaisingEvents = false;
            });

            var local = watched.Select(e => (e.FullPath, (SyncEvent)e))
                .Merge(_fileScanner.Changed.Merge(_folderScanner.Changed).Select(c => (c.Path, ToEvent(c))))
                .Where(x => x.Item1 != syncPath)
                .Select(x => Observable.FromAsync(() => ResolveLocal(x.Item1, x.Item2, cancellationToken)));
            var cloud = _cloudScanner.NodesChanged
                .SelectMany(nodes => nodes)
                .Select(node => Observable.FromAsync(() => ResolveCloud(node, cancellationToken)));

            using (local.Merge(cloud).Concat().Where(op => op != null).Subscribe(_operationFound.OnNext))
            {
                try
                {
                    await Task.Delay(Timeout.Infinite, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private static FileSystemEvent WatcherEvent(string path, ChangeType changeType)
        {
            return new FileSystemEvent
            {
                FullPath = path,
                ChangeType = changeType,
                TargetType = Directory.Exists(path) ? TargetType.Folder : File.Exists(path) ? TargetType.File : TargetType.Unknown,
                EventSource = EventSource.FileSystemWatcher,
                Timestamp = DateTimeOffset.Now
            };
        }

        private static SyncEvent ToEvent(PathChange change)
        {
            return new SyncEvent { EventSource = PathChange.EventSource, ChangeType = change.ChangeType, Timestamp = DateTimeOffset.Now };
        }

        /// <summary>
        /// A path the database does not know gets the record of the item renamed or moved to it, or
        /// a new record from what is on disk; a path neither on disk nor in the database leads to
        /// nothing.
        /// </summary>
        private async Task<Operation> ResolveLocal(string path, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            try
            {
                var record = _filesSyncDatabase.GetFileByLocalPath(path);
                if (record == null)
                {
                    var localFile = _fileSystem.GetPath(path);
                    if (localFile.TargetType == TargetType.Unknown)
                    {
                        return null;
                    }

                    record = GetMovedRecord(path) ?? new FilesSyncRecord(localFile);
                }

                var cloudNode = record.NodeId == null ? null : _cloudDriveDatabase.GetNodeByNodeId(record.NodeId);
                var lastSyncNode = record.NodeId == null ? null : _filesSyncDatabase.GetNodeByNodeId(record.NodeId);
                return await _resolver.GetOperation(cloudNode, lastSyncNode, record, syncEvent, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Warning(e, "Could not resolve {event} for {path}", syncEvent, path);
                return null;
            }
        }

        /// <summary>
        /// An item renamed or moved on disk carries its sync metadata along (the same system file
        /// id tells it from a copy): its record, whose old path is gone, follows it to the new path.
        /// </summary>
        private FilesSyncRecord GetMovedRecord(string path)
        {
            var metadata = _metadata.Get(path);
            if (!_metadata.ValidateFileId(metadata, path))
            {
                return null;
            }

            var record = (metadata.NodeId == null ? null : _filesSyncDatabase.GetFileByNodeId(metadata.NodeId))
                         ?? (metadata.Uuid == null ? null : _filesSyncDatabase.GetFileByUuid(metadata.Uuid));
            if (record?.LocalPath == null || record.IsRoot || _fileSystem.Exists(record.LocalPath))
            {
                return null;
            }

            record.LocalPath = path;
            return record;
        }

        private async Task<Operation> ResolveCloud(Node cloudNode, CancellationToken cancellationToken)
        {
            try
            {
                var record = _filesSyncDatabase.GetFileByNodeId(cloudNode.NodeId);
                var lastSyncNode = _filesSyncDatabase.GetNodeByNodeId(cloudNode.NodeId);
                var syncEvent = new SyncEvent
                {
                    EventSource = EventSource.CloudDriveScanner,
                    ChangeType = lastSyncNode == null ? ChangeType.Create : cloudNode.Status == "AVAILABLE" ? ChangeType.Modify : ChangeType.Delete,
                    Timestamp = DateTimeOffset.Now
                };
                return await _resolver.GetOperation(cloudNode, lastSyncNode, record, syncEvent, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Warning(e, "Could not resolve the cloud change of {node}", cloudNode.NodeId);
                return null;
            }
        }
    }
}
