using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    // The legacy sync folder's scanners and watcher, on a temporary sync folder and a real sync
    // database file; the settings and the cloud side answer their defaults.
    public class SyncFolderTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("syncfolder").FullName;
        private readonly string _dbFolder = Directory.CreateTempSubdirectory("syncdb").FullName;
        private readonly ILogger _logger = new LoggerConfiguration().CreateLogger();
        private readonly IAppSettings _appSettings = Answering.Of<IAppSettings>((m, _) => m.ReturnType == typeof(int) ? 60 : null);
        private readonly ICustomerSettings _customerSettings;
        private readonly FileSystem _fileSystem;
        private readonly IFilesSyncDatabase _db;
        private FilesSyncRecord _saved;
        private readonly SyncReconciliationWorker _reconciliation;

        public SyncFolderTests()
        {
            _customerSettings = Answering.Of<ICustomerSettings>((m, _) => m.Name == "get_SyncPath" ? _folder : null);
            _fileSystem = new FileSystem(_appSettings);
            _db = Answering.Of<IFilesSyncDatabase>((m, a) => m.Name == "SaveFile" ? (_saved = (FilesSyncRecord)a[0]) != null
                : m.Name == "GetFileByLocalPath" && (string)a[0] == _saved?.LocalPath ? _saved
                : m.Name == "GetAllByParentPath" ? new[] { _saved }.Where(x => x?.LocalParentPath == (string)a[0]).ToList() : null);
            var cloudDb = Answering.Of<ICloudDriveDatabase>();
            _reconciliation = new SyncReconciliationWorker(_appSettings, new TickTockTimer(), _logger, _db, cloudDb, _fileSystem,
                new CloudDriveGetChangesWorker(_appSettings, Answering.Of<ICloudDriveService>(), cloudDb, _logger, new TickTockTimer(), Answering.Of<IEventService>()), _customerSettings);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
            Directory.Delete(_dbFolder, true);
        }

        [Fact]
        public async Task FolderScanFindsANewAndAChangedFile()
        {
            var changed = Path.Combine(_folder, "changed.txt");
            File.WriteAllText(changed, "a");
            Assert.True(_db.SaveFile(new FilesSyncRecord(_fileSystem.GetPath(changed)) { NodeId = "node-1", Status = SyncStatus.Synced }));
            File.AppendAllText(changed, "bc");
            var added = Path.Combine(_folder, "new.txt");
            File.WriteAllText(added, "new");

            var changes = await _reconciliation.Scan(new FolderScanRequest(_folder) { FindChanges = true }, CancellationToken.None).ToList();

            Assert.Equal(new[] { (ChangeType.Modify, changed), (ChangeType.Create, added) },
                changes.Select(x => (x.ChangeType, x.Path)).OrderBy(x => x.Item2).ToArray());
        }

        [Fact]
        public async Task FolderScanGoesIntoSubFoldersAndReportsGoneRecordsOnlyWhenAsked()
        {
            var gone = Path.Combine(_folder, "gone.txt");
            File.WriteAllText(gone, "a");
            _db.SaveFile(new FilesSyncRecord(_fileSystem.GetPath(gone)) { NodeId = "node-1", Status = SyncStatus.Synced });
            File.Delete(gone);
            var inner = Directory.CreateDirectory(Path.Combine(_folder, "album")).FullName;
            File.WriteAllText(Path.Combine(inner, "photo.jpg"), "jpg");

            var shallow = await _reconciliation.Scan(new FolderScanRequest(_folder) { ScanSubFolders = true }, CancellationToken.None).ToList();
            var deep = await _reconciliation.Scan(new FolderScanRequest(_folder) { ScanChildren = true, ScanSubFolders = true, PublishDeletions = true }, CancellationToken.None).ToList();

            Assert.Empty(shallow);
            Assert.Equal(new[] { (ChangeType.Create, inner), (ChangeType.Create, Path.Combine(inner, "photo.jpg")), (ChangeType.Delete, gone) },
                deep.Select(x => (x.ChangeType, x.Path)).ToArray());
        }

        [Fact]
        public async Task WatcherTurnsACreatedFileIntoAnOperation()
        {
            var resolver = new RecordingResolver(new DoNothingOperation(_db, _logger));
            var fileScanner = new FileScannerService(_appSettings, new TickTockTimer(), _logger, _db,
                Answering.Of<IFilesSyncMetadata>(), Answering.Of<ISelectiveSyncService>(), _fileSystem);
            var watcher = new SyncWatcherWorker(_appSettings, new TickTockTimer(), _logger, _reconciliation, fileScanner, _reconciliation,
                _db, Answering.Of<ICloudDriveDatabase>(), _fileSystem, resolver, _customerSettings) { UnhandledException = _ => { } };
            var found = watcher.OperationFound.FirstAsync().ToTask();
            await watcher.Start();

            // The watcher comes up on its own thread, so the file is written again until it is seen.
            var path = Path.Combine(_folder, "photo.jpg");
            for (var i = 0; i < 50 && !found.IsCompleted; i++)
            {
                File.WriteAllText(path, "jpg " + i);
                await Task.WhenAny(found, Task.Delay(200));
            }

            Assert.Same(resolver.Operation, await found);
            await watcher.Stop();
            Assert.Equal(path, resolver.Record.LocalPath);
            Assert.Equal(0, resolver.Record.Id);
            Assert.True(resolver.Event.EventSource.HasFlag(EventSource.FileSystemWatcher));
        }

        private sealed class RecordingResolver : IResolver
        {
            public RecordingResolver(Operation operation) => Operation = operation;

            public Operation Operation { get; }
            public FilesSyncRecord Record { get; private set; }
            public SyncEvent Event { get; private set; }

            public Task<Operation> GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord filesSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
            {
                Record = filesSyncRecord;
                Event = syncEvent;
                return Task.FromResult(Operation);
            }

            public bool IsResolved(Operation operation) => false;
        }

        // Answers every call with the given answer, else the return type's default.
        public class Answering : DispatchProxy
        {
            private Func<MethodInfo, object[], object> _answer;

            public static T Of<T>(Func<MethodInfo, object[], object> answer = null)
            {
                var proxy = Create<T, Answering>();
                ((Answering)(object)proxy)._answer = answer;
                return proxy;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                var type = targetMethod.ReturnType;
                return _answer?.Invoke(targetMethod, args) ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
            }
        }
    }
}
