/*
 * Tests three local sync rules against real files written into a temporary folder, checking
 * whether each rule's IsMatch accepts a record and which operation its GetOperation builds. The
 * fake database answers node-id lookups from _syncedFolders and exclusion checks from
 * _excludedFolders, so a test sets the cloud side by filling these two collections before it asks
 * the rules. NewFile and SaveFolder create the disk entries first, because the rules work through
 * a real FileSystem. xUnit makes a new instance for each test, so each test gets its own temp
 * folder, and Dispose removes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.ShortCircuitRules;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.StartupTasks;
using AmazonCloudDrive.Tests.Diagnostics;
using Serilog;
using Xunit;
using FileSystem = Amazon.CloudDrive.Infrastructure.FileSystem;

namespace AmazonCloudDrive.Tests.Sync
{
    // The local rules' decisions on a real sync folder in a temp folder. The sync database is a
    // small fake: the real one cannot yet create its nodes table here (Node's table mapper is not
    // applied by sqlite-net-pcl).
    public class LocalRulesTests : IDisposable
    {
        /// <summary>
        /// A fresh temp directory for each test instance; every path the tests build lies under it.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("sync").FullName;
        /// <summary>
        /// Maps a folder path, written as Path.Combine gives it with no trailing separator, to the
        /// node id the fake database reports for it; GetValueOrDefault yields null for any path not
        /// listed, which stands for a folder with no cloud node.
        /// </summary>
        private readonly Dictionary<string, string> _syncedFolders = new Dictionary<string, string>();
        /// <summary>
        /// Entries must be in the form NormalizePathWithTrailingSlash gives, because the fake
        /// normalizes the asked path the same way before the lookup; an entry added without
        /// normalizing would never match.
        /// </summary>
        private readonly HashSet<string> _excludedFolders = new HashSet<string>();
        private readonly IFilesSyncDatabase _db;
        private readonly IFileSystem _fileSystem;
        private readonly SelectiveSyncService _selectiveSync;
        /// <summary>
        /// A logger with no sinks configured, so operations can log without producing output.
        /// </summary>
        private readonly ILogger _logger = new LoggerConfiguration().CreateLogger();
        /// <summary>
        /// Every disk-side check uses this event: the file-system walker reporting a created item.
        /// </summary>
        private static readonly SyncEvent FromDisk = new SyncEvent { EventSource = EventSource.FileSystemWalker, ChangeType = ChangeType.Create };
        /// <summary>
        /// Database-pass event, with no change type set; the reset test below relies on its source.
        /// </summary>
        private static readonly SyncEvent FromDatabase = new SyncEvent { EventSource = EventSource.Database };

        public LocalRulesTests()
        {
            var settings = Fake<IAppSettings>.Of(new Dictionary<string, object> { ["MaxRetriesBeforeSyncRecordReset"] = 3 });
            // The lambdas close over the instance collections, so entries a test adds later are
            // seen by every call made after them; args[0] is the path handed to the database
            // method.
            _db = Fake<IFilesSyncDatabase>.Of(new Dictionary<string, object>
            {
                ["GetNodeIdByLocalPath"] = (Func<object[], object>)(args => _syncedFolders.GetValueOrDefault((string)args[0])),
                ["IsFolderExcluded"] = (Func<object[], object>)(args => _excludedFolders.Contains(PathEx.NormalizePathWithTrailingSlash((string)args[0]))),
            });
            _fileSystem = new FileSystem(settings);
            // Selective sync sits on the fake database, so its exclusion answers come from
            // _excludedFolders; the other three services are empty fakes.
            _selectiveSync = new SelectiveSyncService(_db, Fake<ICloudDriveDatabase>.Of(), Fake<ISyncPathMapper>.Of(), Fake<ICloudDriveScannerService>.Of());
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public async Task NewLocalFileIsUploadedUnlessItsFolderIsLeftOut()
        {
            // The rules get factories rather than finished operations; each factory builds a new
            // operation whenever it is invoked.
            var uploadRule = new UploadFileRule(() => new UploadFileOperation(Fake<IFilesSyncStorageService>.Of(), _db, _logger,
                Fake<IFileScannerService>.Of(), Fake<IFastHashService>.Of(), Fake<IAppSettings>.Of(), Fake<INodeService>.Of(), _fileSystem), _fileSystem, _selectiveSync);
            var ignoreRule = new IgnoreLocalUnselectedFileRule(() => new IgnoredRecordOperation(_db, _logger, _selectiveSync), _selectiveSync, _fileSystem);
            var photo = NewFile("Photos", "cat.jpg");
            var leftOut = NewFile("Old", "dog.jpg");
            // Only the parent folder "Old" is excluded, so dog.jpg is judged by the folder that
            // holds it.
            _excludedFolders.Add(PathEx.NormalizePathWithTrailingSlash(Path.Combine(_folder, "Old")));

            // A new file on disk with no cloud node and no last-synced node (both null) matches
            // the upload rule.
            Assert.True(await uploadRule.IsMatch(null, null, photo, FromDisk, CancellationToken.None));
            var upload = Assert.IsType<UploadFileOperation>(uploadRule.GetOperation(null, null, photo));
            Assert.Equal((SyncTransferType.Upload, photo), (upload.TransferType, upload.FileRecord));
            // Already in the cloud, or in a place left out: no upload; the left-out file is ignored.
            Assert.False(await uploadRule.IsMatch(new Node { NodeId = "n1", Status = "AVAILABLE" }, null, photo, FromDisk, CancellationToken.None));
            Assert.False(await uploadRule.IsMatch(null, null, leftOut, FromDisk, CancellationToken.None));
            Assert.True(await ignoreRule.IsMatch(null, null, leftOut, FromDisk, CancellationToken.None));
            Assert.False(await ignoreRule.IsMatch(null, null, photo, FromDisk, CancellationToken.None));
        }

        [Fact]
        public async Task LocalRenameRenamesTheCloudFileAndLocalMoveMovesIt()
        {
            // The cloud side of the rename: the node comes back under the name asked for.
            var storage = Fake<IFilesSyncStorageService>.Of(new Dictionary<string, object>
            {
                ["RenameNode"] = (Func<object[], object>)(args => Task.FromResult(new Node { NodeId = ((Node)args[0]).NodeId, Name = (string)args[1] }))
            });
            // The rename rule gets RenameProbe so the test can run the operation's protected
            // InternalRun itself.
            var renameRule = new RenameCloudFileRule(() => new RenameProbe(storage, _db, _logger), _fileSystem, _db);
            var moveRule = new MoveCloudFileRule(() => new MoveCloudFileOperation(storage, _db, _logger, Fake<IFileScannerService>.Of()), _fileSystem, _db);
            // Photos maps to "photos", the synced node's parent, so a file still under it has only
            // a new name; Trips maps to a different parent.
            SaveFolder("Photos", "photos");
            SaveFolder("Trips", "trips");
            var synced = new Node { NodeId = "n1", Name = "cat.jpg", Kind = "FILE", Status = "AVAILABLE", Parents = new List<string> { "photos" } };
            // The colon in this name is checked at the end against the name the cloud receives.
            var renamed = NewFile("Photos", "cat: at home.jpg");
            renamed.LastSynced = DateTimeOffset.Now;
            var moved = NewFile("Trips", "cat.jpg");
            moved.LastSynced = DateTimeOffset.Now;

            // Same parent with a new name matches only the rename rule; a new parent with the same
            // name matches only the move rule.
            Assert.True(await renameRule.IsMatch(synced, synced, renamed, FromDisk, CancellationToken.None));
            Assert.False(await moveRule.IsMatch(synced, synced, renamed, FromDisk, CancellationToken.None));
            Assert.True(await moveRule.IsMatch(synced, synced, moved, FromDisk, CancellationToken.None));
            Assert.False(await renameRule.IsMatch(synced, synced, moved, FromDisk, CancellationToken.None));
            // Moved into a folder not in the cloud yet: still a move (it waits for the folder).
            var intoNew = NewFile("New", "cat.jpg");
            intoNew.LastSynced = DateTimeOffset.Now;
            Assert.True(await moveRule.IsMatch(synced, synced, intoNew, FromDisk, CancellationToken.None));

            // The cloud gets the name back from its on-disk form (':' stands for '/').
            var rename = (RenameProbe)renameRule.GetOperation(synced, synced, renamed);
            // The fake storage echoes args[1] as the node's name, so the asserted name is exactly
            // what the operation sent.
            Assert.True(await rename.Work());
            Assert.Equal(("n1", "cat/ at home.jpg"), (rename.CloudNode.NodeId, rename.CloudNode.Name));
        }

        [Fact]
        public async Task RecordRetriedTooOftenIsResetOnlyFromTheDatabasePass()
        {
            // The rule is given its own settings fake with a limit of 3.
            var rule = new ResetRecordRule(() => new ResetRecordOperation(_db, _fileSystem, Fake<IFolderScannerService>.Of(),
                Fake<IFileScannerService>.Of(), Fake<ICloudDriveScannerService>.Of(), _logger), Fake<IAppSettings>.Of(new Dictionary<string, object> { ["MaxRetriesBeforeSyncRecordReset"] = 3 }));
            var record = NewFile("Photos", "cat.jpg");
            // Retries equal to the limit: the rule matches at 3 and not at 2, so reaching the
            // limit is enough.
            record.Retries = 3;

            Assert.True(await rule.IsMatch(null, null, record, FromDatabase, CancellationToken.None));
            Assert.IsType<ResetRecordOperation>(rule.GetOperation(null, null, record));
            // From the watcher the reset could not persist; below the limit it is not due.
            Assert.False(await rule.IsMatch(null, null, record, FromDisk, CancellationToken.None));
            record.Retries = 2;
            Assert.False(await rule.IsMatch(null, null, record, FromDatabase, CancellationToken.None));
        }

        /// <summary>
        /// Writes the name as the file's content, so the file is never empty; the returned record
        /// is kept in no database.
        /// </summary>
        private FilesSyncRecord NewFile(string folder, string name)
        {
            var path = Path.Combine(_folder, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            return new FilesSyncRecord { LocalPath = path, TargetType = TargetType.File };
        }

        /// <summary>
        /// Creates the folder on disk and registers its path, with no trailing separator, as synced
        /// under nodeId.
        /// </summary>
        private void SaveFolder(string folder, string nodeId)
        {
            Directory.CreateDirectory(Path.Combine(_folder, folder));
            _syncedFolders[Path.Combine(_folder, folder)] = nodeId;
        }

        /// <summary>
        /// Exists only to expose InternalRun to the tests.
        /// </summary>
        private class RenameProbe : RenameCloudFileOperation
        {
            public RenameProbe(IFilesSyncStorageService storage, IFilesSyncDatabase db, ILogger logger)
                : base(storage, db, logger, Fake<IFileScannerService>.Of())
            {
            }

            public Task<bool> Work() => InternalRun(null, CancellationToken.None);
        }
    }
}
