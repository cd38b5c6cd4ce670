/*
 * Exercises the sync reconciliation worker, the sync watcher and the sync database's folder
 * queries against real files and database files made fresh for each test instance. Each test seeds
 * records through Save or direct inserts, changes real files, then checks one of several results:
 * the change events a folder scan yields, the nodes a cloud scan publishes, what a folder deletion
 * leaves, or how folder statuses roll up. The watcher tests build the worker with a resolver that
 * records its arguments and hands back one fixed operation. UntilFound starts the watcher, repeats
 * a change until an operation is reported, then stops it. Dispose removes both temporary folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Serilog;
using AmazonCloudDrive.Tests.Diagnostics;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    // The legacy sync folder's scanners and watcher, on a temporary sync folder and real sync and
    // cloud database files; the settings and the cloud service answer their defaults.
    public class SyncFolderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets folders of its own and no test
        /// sees another's files or databases.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("syncfolder").FullName;
        private readonly string _dbFolder = Directory.CreateTempSubdirectory("syncdb").FullName;
        /// <summary>
        /// A Serilog logger with no sinks configured, so log calls write nowhere.
        /// </summary>
        private readonly ILogger _logger = new LoggerConfiguration().CreateLogger();
        private readonly IAppSettings _appSettings = Fake<IAppSettings>.Of(new Dictionary<string, object> { ["WorkerRunLoopCheckInSeconds"] = 60 });
        private readonly ICustomerSettings _customerSettings;
        private readonly FileSystem _fileSystem;
        private readonly FilesSyncDatabase _db;
        private readonly CloudDriveDatabase _cloudDb;
        private readonly SyncReconciliationWorker _reconciliation;

        public SyncFolderTests()
        {
            // Assigned in the constructor because a field initializer cannot read the instance
            // field _folder; the databases and workers below are built from these settings, so
            // this comes first.
            _customerSettings = Fake<ICustomerSettings>.Of(new Dictionary<string, object> { ["SyncPath"] = _folder });
            _fileSystem = new FileSystem(_appSettings);
            // Both databases are real files under the temporary database folder, so a record a
            // test inserts is read back by the workers through the same instances.
            _db = new FilesSyncDatabase(Fake<ICustomerInfo>.Of(), _customerSettings, Fake<IAppInfo>.Of(), _appSettings,
                Fake<IFilesSyncMetadata>.Of(new Dictionary<string, object> { ["Set"] = true }),
                Fake<ITransferEventService>.Of(), Fake<IEventService>.Of(), Path.Combine(_dbFolder, "sync.db"));
            _cloudDb = new CloudDriveDatabase(Fake<ICustomerInfo>.Of(), Fake<IAppInfo>.Of(), Path.Combine(_dbFolder, "cloud.db"));
            // The worker shares the database, cloud database and file system instances the tests
            // seed, so what a test saves is what the worker scans.
            _reconciliation = new SyncReconciliationWorker(_appSettings, new TickTockTimer(), _logger, _db, _cloudDb, _fileSystem,
                Fake<ICloudDriveChangesService>.Of(), _customerSettings);
        }

        public void Dispose()
        {
            // The deletes are recursive and take the database files with the folders; they run
            // after each test.
            Directory.Delete(_folder, true);
            Directory.Delete(_dbFolder, true);
        }

        // Stores the file's record as the sync database reads it (SaveFile would also count metrics).
        private void Save(string path) => _db.Write(conn => conn.Insert(new FilesSyncRecord(_fileSystem.GetPath(path)) { NodeId = "node-" + path, Uuid = path }));

        [Fact]
        public async Task FolderScanFindsANewAndAChangedFile()
        {
            var changed = Path.Combine(_folder, "changed.txt");
            File.WriteAllText(changed, "a");
            Save(changed);
            // The record is saved after the first write and the file then grows by two bytes, so
            // the file on disk no longer matches what its record was saved against.
            File.AppendAllText(changed, "bc");
            // new.txt has no record, so it is expected as a create.
            var added = Path.Combine(_folder, "new.txt");
            File.WriteAllText(added, "new");

            // ToList gathers the whole change stream once the scan completes.
            var changes = await _reconciliation.Scan(new FolderScanRequest(_folder) { FindChanges = true }, CancellationToken.None).ToList();

            // Sorting by path puts changed.txt before new.txt, so the expected order holds
            // whatever order the scan emits them in.
            Assert.Equal(new[] { (ChangeType.Modify, changed), (ChangeType.Create, added) },
                changes.Select(x => (x.ChangeType, x.Path)).OrderBy(x => x.Item2).ToArray());
        }

        [Fact]
        public async Task FolderScanGoesIntoSubFoldersAndReportsGoneRecordsOnlyWhenAsked()
        {
            var gone = Path.Combine(_folder, "gone.txt");
            File.WriteAllText(gone, "a");
            Save(gone);
            // gone.txt keeps its record after the file is deleted, so only a scan that publishes
            // deletions can report it.
            File.Delete(gone);
            // The folder and its photo have no records, so each is a create once the scan goes
            // into the folder's children.
            var inner = Directory.CreateDirectory(Path.Combine(_folder, "album")).FullName;
            File.WriteAllText(Path.Combine(inner, "photo.jpg"), "jpg");

            // With ScanSubFolders alone the scan reports nothing: not the unrecorded folder, nor
            // its photo, nor the gone record.
            var shallow = await _reconciliation.Scan(new FolderScanRequest(_folder) { ScanSubFolders = true }, CancellationToken.None).ToList();
            var deep = await _reconciliation.Scan(new FolderScanRequest(_folder) { ScanChildren = true, ScanSubFolders = true, PublishDeletions = true }, CancellationToken.None).ToList();

            Assert.Empty(shallow);
            // Compared without sorting: the folder's create comes before its photo's, and the
            // deletion comes last.
            Assert.Equal(new[] { (ChangeType.Create, inner), (ChangeType.Create, Path.Combine(inner, "photo.jpg")), (ChangeType.Delete, gone) },
                deep.Select(x => (x.ChangeType, x.Path)).ToArray());
        }

        [Fact]
        public async Task CloudScanReportsTheNodesChangedSinceTheLastSync()
        {
            var file = Path.Combine(_folder, "photo.jpg");
            File.WriteAllText(file, "jpg");
            Save(file);
            // The sync database remembers version 1 as last synced while the cloud database holds
            // version 2, so the node differs from its last sync.
            _db.SaveNode(new Node { NodeId = "node-" + file, Name = "photo.jpg", Kind = "FILE", Status = "AVAILABLE", Version = 1 });
            _cloudDb.SaveNode(new Node { NodeId = "node-" + file, Name = "photo.jpg", Kind = "FILE", Status = "AVAILABLE", Version = 2 });
            // Subscribed before Start so the first publication cannot be missed; the 10-second
            // timeout fails the test instead of letting it hang.
            var changed = _reconciliation.NodesChanged.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

            _reconciliation.RequestScan();
            await _reconciliation.Start();
            var nodes = await changed;
            await _reconciliation.Stop();

            // Assert.Single requires exactly one node to be published and returns it, and its
            // version must be the cloud's 2.
            Assert.Equal(2, Assert.Single(nodes).Version);
        }

        [Fact]
        public void DeletingAFolderRecordKeepsTheRecordsOfASiblingItsNameBegins()
        {
            var folder = Directory.CreateDirectory(Path.Combine(_folder, "album")).FullName;
            // album2 begins with the characters of album, so a deletion matched by path prefix
            // alone would also take this photo's record; the test requires the record to survive.
            var kept = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "album2")).FullName, "photo.jpg");
            File.WriteAllText(kept, "jpg");
            Save(folder);
            Save(kept);

            // DeleteFile must report success for the folder's own record.
            Assert.True(_db.DeleteFile(_db.GetFileByLocalPath(folder)));
            Assert.NotNull(_db.GetFileByLocalPath(kept));
        }

        [Fact]
        public void AFolderHasNoUnsyncedChildrenForTheFilesOfASiblingItsNameBegins()
        {
            var folder = Directory.CreateDirectory(Path.Combine(_folder, "album")).FullName;
            var unsynced = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "album2")).FullName, "photo.jpg");
            File.WriteAllText(unsynced, "jpg");
            // Inserted without the node ID and UUID that Save sets.
            _db.Write(conn => conn.Insert(new FilesSyncRecord(_fileSystem.GetPath(unsynced))));

            // The only unsynced file lies under album2, so album must report no unsynced children.
            Assert.False(_db.HasUnsyncedChildren(folder));
        }

        [Fact]
        public void AFolderStatusTakesNoStatusFromTheFilesOfASiblingItsNameBegins()
        {
            var folder = Directory.CreateDirectory(Path.Combine(_folder, "album")).FullName;
            var waiting = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "album2")).FullName, "photo.jpg");
            File.WriteAllText(waiting, "jpg");
            Save(folder);
            // Were the sibling's waiting photo taken for a child of album, the folder would take
            // the waiting status.
            _db.Write(conn => conn.Insert(new FilesSyncRecord(_fileSystem.GetPath(waiting)) { Status = SyncStatus.Waiting }));

            // The bulk update runs before the folder's reported status is read; album has no
            // children of its own, so it stays synced.
            _db.BulkUpdateFolderReportedStatus();
            Assert.Equal(SyncStatus.Synced, _db.GetFileByLocalPath(folder).ReportedStatus);
            // The bubbled statuses are checked separately, and none may give album the waiting
            // status.
            Assert.DoesNotContain(_db.ComputeBubbledStatus(), s => s.FolderPath == folder && s.Status == SyncStatus.Waiting);
        }

        // The watcher as the container builds it: the reconciliation worker scans folders and the
        // cloud, the file scanner paths; the resolver records what it is given.
        private (SyncWatcherWorker, RecordingResolver) Watcher()
        {
            // DoNothingOperation is only a value for the resolver to hand back, and the tests
            // compare it by reference.
            var resolver = new RecordingResolver(new DoNothingOperation(_db, _logger));
            var fileScanner = new FileScannerService(_appSettings, new TickTockTimer(), _logger, _db,
                Fake<IFilesSyncMetadata>.Of(), Fake<ISelectiveSyncService>.Of(), _fileSystem);
            // The same reconciliation worker goes in twice, in both scanner places; the empty
            // UnhandledException handler drops exceptions reported through it.
            return (new SyncWatcherWorker(_appSettings, new TickTockTimer(), _logger, _reconciliation, fileScanner, _reconciliation,
                _db, _cloudDb, _fileSystem, resolver, _customerSettings, Fake<IFilesSyncMetadata>.Of()) { UnhandledException = _ => { } }, resolver);
        }

        // The watcher comes up on its own thread, so the change is made again until an operation is found.
        private static async Task<Operation> UntilFound(SyncWatcherWorker watcher, Action change)
        {
            // Subscribed before Start so an operation found while the watcher starts is not
            // missed.
            var found = watcher.OperationFound.FirstAsync().ToTask();
            await watcher.Start();
            try
            {
                // At most 50 rounds of about 200 ms each, so roughly 10 seconds, ending early once
                // an operation arrives.
                for (var i = 0; i < 50 && !found.IsCompleted; i++)
                {
                    change();
                    await Task.WhenAny(found, Task.Delay(200));
                }

                // If nothing came, WaitAsync allows one more second and then throws a
                // TimeoutException, which fails the test.
                return await found.WaitAsync(TimeSpan.FromSeconds(1));
            }
            finally
            {
                // Stop runs even when the wait throws, so the watcher does not keep running after
                // the test.
                await watcher.Stop();
            }
        }

        [Fact]
        public async Task WatcherTurnsACreatedFileIntoAnOperation()
        {
            var (watcher, resolver) = Watcher();
            var path = Path.Combine(_folder, "photo.jpg");

            // Assert.Same checks that the watcher reported the resolver's own operation object.
            Assert.Same(resolver.Operation, await UntilFound(watcher, () =>
            {
                // The watcher tells of names only: the file is made anew each time.
                File.Delete(path);
                File.WriteAllText(path, "jpg");
            }));
            Assert.Equal(path, resolver.Record.LocalPath);
            // No record was saved for this path, and the record the resolver receives carries Id
            // 0.
            Assert.Equal(0, resolver.Record.Id);
            // The event source is checked with HasFlag, so other sources may be set alongside the
            // file system watcher.
            Assert.True(resolver.Event.EventSource.HasFlag(EventSource.FileSystemWatcher));
        }

        [Fact]
        public async Task WatcherResolvesACloudNodeWithItsRecordAndLastSyncedNode()
        {
            var (watcher, resolver) = Watcher();
            var file = Path.Combine(_folder, "photo.jpg");
            File.WriteAllText(file, "jpg");
            Save(file);
            _db.SaveNode(new Node { NodeId = "node-" + file, Name = "photo.jpg", Kind = "FILE", Status = "AVAILABLE", Version = 1 });
            _cloudDb.SaveNode(new Node { NodeId = "node-" + file, Name = "photo.jpg", Kind = "FILE", Status = "TRASH", Version = 2 });

            // ScanNode is repeated each round so the node reaches the watcher once it is
            // listening.
            Assert.Same(resolver.Operation, await UntilFound(watcher, () => _reconciliation.ScanNode("node-" + file)));
            // The resolver gets the file's saved record, the trashed version 2 from the cloud
            // database, and version 1 from the sync database as the last synced node.
            Assert.Equal((file, "TRASH", 1), (resolver.Record.LocalPath, resolver.CloudNode.Status, resolver.LastSyncNode.Version));
            // The trashed node reaches the resolver as a delete from the cloud scanner.
            Assert.Equal((EventSource.CloudDriveScanner, ChangeType.Delete), (resolver.Event.EventSource, resolver.Event.ChangeType));
        }

        /// <summary>
        /// Keeps the arguments of the last GetOperation call and answers the operation it was built
        /// with every time.
        /// </summary>
        private sealed class RecordingResolver : IResolver
        {
            public RecordingResolver(Operation operation) => Operation = operation;

            public Operation Operation { get; }
            public Node CloudNode { get; private set; }
            public Node LastSyncNode { get; private set; }
            public FilesSyncRecord Record { get; private set; }
            public SyncEvent Event { get; private set; }

            public Task<Operation> GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord filesSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
            {
                (CloudNode, LastSyncNode, Record, Event) = (cloudNode, lastSyncNode, filesSyncRecord, syncEvent);
                return Task.FromResult(Operation);
            }

            public bool IsResolved(Operation operation) => false;
        }
    }
}
