/*
 * Exercises the cloud-side sync rules by asking each rule's IsMatch about combinations of a cloud
 * node, its last-synced copy and a local record, then running the operation it hands back. Every
 * collaborator the rules consult comes from Fake with fixed answers: a path mapper returning one
 * path, a selection service returning one yes or no, a node service reporting deletion. The file
 * system is real and rooted in a per-test temp folder, so the tests can check the disk and the
 * record after an operation runs. xUnit builds a new instance per test, so each test gets its own
 * folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using AmazonCloudDrive.Tests.UI;
using Xunit;
using ILogger = Serilog.ILogger;

namespace AmazonCloudDrive.Tests.Sync
{
    // The cloud-side sync rules' decisions, on a real file system in a temp folder.
    public class CloudRulesTests : IDisposable
    {
        /// <summary>
        /// Every IsMatch call here passes this one event, marking the change as coming from the
        /// cloud watcher.
        /// </summary>
        private static readonly SyncEvent CloudEvent = new SyncEvent { EventSource = EventSource.CloudDriveWatcher };
        /// <summary>
        /// The "N" format gives the Guid's 32 hex digits without dashes, so each instance gets a
        /// folder no other run uses.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cloudrules-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Logger.None discards every log event, so rules and operations can log without any sink
        /// being set up.
        /// </summary>
        private readonly ILogger _logger = Serilog.Core.Logger.None;
        /// <summary>
        /// The only setting this FileSystem is given is FileStreamDownloadBuffer, answered as 4096.
        /// </summary>
        private readonly FileSystem _fileSystem = new FileSystem(Fake<IAppSettings>.Create(f => f.Values["FileStreamDownloadBuffer"] = 4096));
        /// <summary>
        /// Operations that save through this database are told the save succeeded, without any
        /// storage behind it.
        /// </summary>
        private readonly IFilesSyncDatabase _db = Fake<IFilesSyncDatabase>.Create(f => f.Values["SaveFile"] = true);
        private readonly ICloudDriveScannerService _scanner = Fake<ICloudDriveScannerService>.Create();

        public CloudRulesTests()
        {
            // Created before any test writes into it; DownloadFileOperation and the real database
            // below both expect their folder to exist.
            Directory.CreateDirectory(_folder);
            // Operation.Run counts a metric; without the app's container it goes to a stand-in.
            var metrics = typeof(App).GetField("_metricsService", BindingFlags.NonPublic | BindingFlags.Static);
            // The field is static, so once set it holds for the whole test process; a value
            // already placed there is left as it is.
            if (metrics.GetValue(null) == null)
            {
                metrics.SetValue(null, Fake<IHealthMetricService>.Create());
            }
        }

        /// <summary>
        /// Deleted recursively, because one test also creates a db subfolder with a database file
        /// inside it.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public async Task NewCloudFileIsDownloadedToItsLocalPath()
        {
            var target = Path.Combine(_folder, "photo.jpg");
            var node = File("n1", "photo.jpg", "md5-1");
            var record = new FilesSyncRecord { LocalPath = target, NodeId = "n1" };
            // DownloadFile answers with an OK response whose stream holds the UTF-8 bytes of "jpeg
            // bytes", the text checked on disk afterwards.
            var cloud = Fake<ICloudDriveService>.Create(f => f.Values["DownloadFile"] = Task.FromResult(new AmazonHttpResponse<ObservableStream>
            {
                StatusCode = HttpStatusCode.OK,
                Data = new ObservableStream(new MemoryStream(Encoding.UTF8.GetBytes("jpeg bytes")), true)
            }));
            // A real database file under the temp folder, so the record the operation saves can be
            // read back by local path further down.
            var db = new FilesSyncDatabase(Fake<ICustomerInfo>.Create(), Fake<ICustomerSettings>.Create(), Fake<IAppInfo>.Create(), Fake<IAppSettings>.Create(),
                Fake<IFilesSyncMetadata>.Create(f => f.Values["Set"] = true), Fake<ITransferEventService>.Create(), Fake<IEventService>.Create(), Path.Combine(_folder, "db", "sync.db"));
            // The operation is only built when the rule asks for it, and it is given the same
            // mapper as the rule, so it writes to the path the rule checked.
            LateBound<DownloadFileOperation> op = () => new DownloadFileOperation(db, _logger, _scanner, cloud, PathMapper(target), _fileSystem);
            // Selection(true) makes the node count as chosen for sync; the mapper points it at
            // target, which does not exist yet.
            var rule = new DownloadFileRule(op, Selection(true), PathMapper(target), _fileSystem);

            Assert.True(await rule.IsMatch(node, null, record, CloudEvent, CancellationToken.None));
            // Context(db) makes the run use the real database rather than the shared _db, whose
            // answers are fixed.
            var status = await rule.GetOperation(node, null, record).Run(Context(db), CancellationToken.None);

            Assert.Equal(OperationStatus.Completed, status);
            Assert.Equal("jpeg bytes", System.IO.File.ReadAllText(target));
            var saved = db.GetFileByLocalPath(target);
            // Comparing tuples checks all three saved fields in one assertion.
            Assert.Equal(("n1", "md5-1", SyncStatus.Synced), (saved.NodeId, saved.Md5, saved.Status));
            // Once on disk, or once synced, the file is not downloaded again.
            Assert.False(await rule.IsMatch(node, null, record, CloudEvent, CancellationToken.None));
            Assert.False(await rule.IsMatch(node, node, new FilesSyncRecord { LocalPath = Path.Combine(_folder, "gone.jpg") }, CloudEvent, CancellationToken.None));
        }

        [Fact]
        public async Task NoChangeOnlyWhenTheNodeIsAsLastSynced()
        {
            var rule = new CloudNoChangeRule();
            var synced = File("n1", "a.jpg", "md5-1");

            // With neither a node nor a last-synced copy there is nothing to change, and the rule
            // claims the case.
            Assert.True(await rule.IsMatch(null, null, new FilesSyncRecord(), CloudEvent, CancellationToken.None));
            // Same id, name and MD5 as the last sync: a match. Changing only the name (next line)
            // or only the MD5 (the line after) breaks it.
            Assert.True(await rule.IsMatch(File("n1", "a.jpg", "md5-1"), synced, null, CloudEvent, CancellationToken.None));
            Assert.False(await rule.IsMatch(File("n1", "b.jpg", "md5-1"), synced, null, CloudEvent, CancellationToken.None));
            Assert.False(await rule.IsMatch(File("n1", "a.jpg", "md5-2"), synced, null, CloudEvent, CancellationToken.None));
            // A node with no last-synced copy is new, so it is not a no-change case.
            Assert.False(await rule.IsMatch(synced, null, null, CloudEvent, CancellationToken.None));
            // The rule only marks the case as handled; it has no operation to run.
            Assert.Null(rule.GetOperation(synced, synced, null));
        }

        [Fact]
        public async Task RenameInTheCloudRenamesTheLocalFileButIsNoMove()
        {
            var oldPath = Path.Combine(_folder, "a.jpg");
            var newPath = Path.Combine(_folder, "b.jpg");
            System.IO.File.WriteAllText(oldPath, "x");
            var record = new FilesSyncRecord { LocalPath = oldPath, NodeId = "n1", TargetType = TargetType.File, Status = SyncStatus.Synced };
            var renamed = File("n1", "b.jpg", "md5-1");
            var lastSync = File("n1", "a.jpg", "md5-1");
            // Both rules get a mapper answering newPath, which sits in the same folder as oldPath
            // and differs only in name.
            var rename = new RenameLocalFileRule(() => new RenameLocalFileOperation(_db, _logger, _scanner, PathMapper(newPath), _fileSystem), PathMapper(newPath), _fileSystem);
            var move = new MoveLocalFileRule(() => new MoveLocalFileOperation(_db, _logger, _scanner, PathMapper(newPath), _fileSystem), PathMapper(newPath), _fileSystem);

            // renamed and lastSync both have the default parent "p1", so the move rule does not
            // claim a change of name alone.
            Assert.False(await move.IsMatch(renamed, lastSync, record, CloudEvent, CancellationToken.None));
            Assert.True(await rename.IsMatch(renamed, lastSync, record, CloudEvent, CancellationToken.None));
            var status = await rename.GetOperation(renamed, lastSync, record).Run(Context(), CancellationToken.None);

            Assert.Equal(OperationStatus.Completed, status);
            Assert.True(System.IO.File.Exists(newPath));
            Assert.False(System.IO.File.Exists(oldPath));
            // The operation updates the record object in place, not just the file on disk.
            Assert.Equal(newPath, record.LocalPath);
            // A moved node (other parents) is the move rule's.
            var moved = File("n1", "a.jpg", "md5-1", "other-parent");
            // Here the name is unchanged but the parents differ ("other-parent" against "p1"), so
            // the rename rule steps aside.
            Assert.False(await rename.IsMatch(moved, File("n1", "a.jpg", "md5-1"), record, CloudEvent, CancellationToken.None));
            // For the move case the mapper answers a path in another folder, matching the node's
            // new parent.
            var elsewhere = PathMapper(Path.Combine(_folder, "other", "a.jpg"));
            move = new MoveLocalFileRule(() => new MoveLocalFileOperation(_db, _logger, _scanner, elsewhere, _fileSystem), elsewhere, _fileSystem);
            Assert.True(await move.IsMatch(moved, File("n1", "a.jpg", "md5-1"), record, CloudEvent, CancellationToken.None));
        }

        [Fact]
        public async Task UnselectedNodeIsLeftAloneUnlessASyncedCopyIsOnDisk()
        {
            var path = Path.Combine(_folder, "a.jpg");
            var node = File("n1", "a.jpg", "md5-1");
            // Size 1 equals the length of the one-byte "x" written below; "changed" is seven
            // bytes, so that copy no longer agrees with the record.
            var record = new FilesSyncRecord { LocalPath = path, NodeId = "n1", Status = SyncStatus.Synced, Size = 1 };
            // Selection(false) makes the node unselected for both rules.
            var doNothing = new DoNothingWithUnselectedNodeRule(() => new DoNothingOperation(_db, _logger), Selection(false), _fileSystem);
            // Only IsMatch is exercised here, so the operation factory never needs to build
            // anything.
            var delete = new DeleteLocalUnselectedSyncedFileCloudRule(() => null, Selection(false), _fileSystem);

            // No file on disk yet: there is no local copy to remove, so the do-nothing rule claims
            // the node.
            Assert.True(await doNothing.IsMatch(node, node, record, CloudEvent, CancellationToken.None));
            Assert.False(await delete.IsMatch(node, node, record, CloudEvent, CancellationToken.None));

            System.IO.File.WriteAllText(path, "x");
            Assert.False(await doNothing.IsMatch(node, node, record, CloudEvent, CancellationToken.None));
            Assert.True(await delete.IsMatch(node, node, record, CloudEvent, CancellationToken.None));
            // A local copy changed since the sync is not deleted.
            System.IO.File.WriteAllText(path, "changed");
            Assert.False(await delete.IsMatch(node, node, record, CloudEvent, CancellationToken.None));
        }

        [Fact]
        public async Task NodeTrashedInTheCloudTakesTheLocalCopyOrOnlyTheRecord()
        {
            var path = Path.Combine(_folder, "a.jpg");
            var trashed = File("n1", "a.jpg", "md5-1");
            trashed.Status = NodeStatus.Trash;
            // Waiting, as an operation found for it leaves it: the status does not tell a synced copy.
            var record = new FilesSyncRecord { LocalPath = path, NodeId = "n1", Status = SyncStatus.Waiting, LastSynced = DateTimeOffset.Now, Size = 1 };
            // The node service reports the node as deleted, which both deletion rules consult.
            var nodes = Fake<INodeService>.Create(f => f.Values["IsNodeDeleted"] = Task.FromResult(true));
            var neverSeen = new DoNothingWithUnavailableNodeNeverBeforeSeenRule(() => new DoNothingOperation(_db, _logger));
            var deleteRecord = new DeleteTrashedInCloudRecordRule(() => new DeleteRecordOperation(_db, _logger), nodes, _fileSystem);
            // Only IsMatch is called on this rule, so its operation factory returns nothing.
            var deleteLocal = new DeleteLocalSyncedFileRule(() => null, nodes, _fileSystem);

            // A trashed node with no last-synced copy and no record was never on this machine, so
            // nothing is done.
            Assert.True(await neverSeen.IsMatch(trashed, null, null, CloudEvent, CancellationToken.None));
            Assert.False(await neverSeen.IsMatch(trashed, trashed, record, CloudEvent, CancellationToken.None));
            // The file is absent, so only the record is removed and the local-delete rule does not
            // claim the node.
            Assert.True(await deleteRecord.IsMatch(trashed, trashed, record, CloudEvent, CancellationToken.None));
            Assert.False(await deleteLocal.IsMatch(trashed, trashed, record, CloudEvent, CancellationToken.None));

            // One byte, matching the record's Size of 1; now the local copy exists and its
            // deletion takes over.
            System.IO.File.WriteAllText(path, "x");
            Assert.False(await deleteRecord.IsMatch(trashed, trashed, record, CloudEvent, CancellationToken.None));
            Assert.True(await deleteLocal.IsMatch(trashed, trashed, record, CloudEvent, CancellationToken.None));
        }

        [Fact]
        public async Task NewFolderAtTheTopIsUnselectedOnlyWhenTheCustomerSaysSo()
        {
            // SyncRootNodeId answers "root", the same id given as the folder's only parent below,
            // so the folder counts as top-level.
            var db = Fake<IFilesSyncDatabase>.Create(f => f.Values["SyncRootNodeId"] = "root");
            var settings = Fake<ICustomerSettings>.Create(f => f.Values["ExcludeNewCloudFolders"] = true);
            var selection = Selection(true);
            var rule = new UnselectNewCloudFoldersRule(() => new UnselectFolderOperation(db, _logger, selection), settings, db, _fileSystem);
            // CreatedDate is set to the current time, so the folder is freshly created when the
            // rule looks at it.
            var folder = new Node { NodeId = "f1", Name = "New", Kind = NodeKind.Folder, Status = NodeStatus.Available, Parents = new List<string> { "root" }, CreatedDate = DateTimeOffset.Now };

            Assert.True(await rule.IsMatch(folder, null, null, CloudEvent, CancellationToken.None));
            // The cast reaches the operation's Reason, which records why the folder was
            // unselected.
            Assert.Equal(ExcludedFolderReason.NewCloudFolder, ((UnselectFolderOperation)rule.GetOperation(folder, null, null)).Reason);
            // With a last-synced copy the folder is not new, so the rule does not claim it.
            Assert.False(await rule.IsMatch(folder, folder, null, CloudEvent, CancellationToken.None));

            // Of reaches the Values of the settings object the rule already holds, so the change
            // shows without building a new rule.
            Fake<ICustomerSettings>.Of(settings).Values["ExcludeNewCloudFolders"] = false;
            Assert.False(await rule.IsMatch(folder, null, null, CloudEvent, CancellationToken.None));
        }

        /// <summary>
        /// Every node is an available file of size 10 whose parent defaults to "p1", so two nodes
        /// differ only in the arguments given.
        /// </summary>
        private static Node File(string id, string name, string md5, string parent = "p1")
        {
            return new Node
            {
                NodeId = id, Name = name, Kind = NodeKind.File, Status = NodeStatus.Available, Parents = new List<string> { parent },
                ContentProperties = new ContentProperties { MD5 = md5, Size = 10 }
            };
        }

        /// <summary>
        /// The mapper answers the same path for every node it is asked about.
        /// </summary>
        private static ISyncPathMapper PathMapper(string localPath) => Fake<ISyncPathMapper>.Create(f => f.Values["GetLocalPath"] = Task.FromResult(localPath));

        /// <summary>
        /// The selection service gives the same answer for every node.
        /// </summary>
        private static ISelectiveSyncService Selection(bool selected) => Fake<ISelectiveSyncService>.Create(f => f.Values["IsNodeSelected"] = Task.FromResult(selected));

        /// <summary>
        /// Without an argument the context uses the shared _db; the resolver's GetOperation always
        /// answers null.
        /// </summary>
        private ISyncContext Context(IFilesSyncDatabase db = null)
        {
            var appSettings = Fake<IAppSettings>.Create(f => f.Values["MaxNumberOfConcurrentNetworkConnections"] = 2);
            return new SyncContext(db ?? _db, Fake<ICloudDriveDatabase>.Create(), Fake<IResolver>.Create(f => f.Values["GetOperation"] = Task.FromResult<Operation>(null)), appSettings, _logger);
        }
    }
}
