/*
 * Runs one-time uploads and restores through the app's container against the collection's local
 * server. Started builds a container, checks that the service is reachable and starts the uploader
 * and downloader workers. UploadOnce enumerates a folder and polls the upload database until every
 * record under it is completed. Later steps take node ids from those records to restore into
 * chosen folders, retry a failed restore, or read content straight from the server. Other tests
 * cover pausing and resuming all workers, and how completed rows count in the one-time backup
 * totals; that last test starts no workers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.ManualUpload;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    // One-time upload and restore as the program joins them, the local server as the cloud.
    [Collection(DataJobsCollection.Name)]
    public class TransferJobTests
    {
        /// <summary>
        /// The collection fixture shares this server with every test; Download reads its base URL
        /// and token.
        /// </summary>
        private readonly LocalServerFixture _server;

        public TransferJobTests(LocalServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// A non-null appSettingsJson selects the container's other constructor. Each caller
        /// disposes the container it gets back.
        /// </summary>
        private static async Task<DataContainer> Started(LocalServerFixture server, string appSettingsJson = null)
        {
            var app = appSettingsJson == null ? new DataContainer(server) : new DataContainer(server, appSettingsJson);
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupUploaderWorker>());
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<ManualDownloaderWorker>());
            return app;
        }

        /// <summary>A folder sent once (the --upload=PATH start flag, drag and drop), as its records show it done.</summary>
        private static async Task<UploadRecord> UploadOnce(DataContainer app, string folder)
        {
            var uploads = app.Resolve<IManualUploadDatabase>();
            // The call returns before the uploads finish, so the wait below polls the database.
            app.Resolve<IEnumerationService>().EnumerateOneTimeBackupUploadPaths(new[] { folder });
            // The wait also needs at least one record besides the folder's own. Without that
            // check, the folder's record alone, once completed, could end the wait before any
            // child was queued.
            await DataContainer.WaitUntil(() => uploads.GetAll().Where(r => r.Path.StartsWith(folder)) is var sent && sent.Any(r => r.Path != folder) && sent.All(r => r.Status == TransferStatus.Completed));
            // The folder's own record holds the cloud node id that later restores use.
            return uploads.GetAll().Single(r => r.Path == folder);
        }

        [Fact]
        public async Task AFolderUploadedOnceSendsItsPhotosAndVideos()
        {
            using var app = await Started(_server);
            // The GUID in the name keeps this folder's StartsWith matches apart from other folders
            // on the shared server.
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Trip " + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "map.pdf"), "a map");
            File.WriteAllText(Path.Combine(folder, "beach.jpg"), "a beach");

            var sent = await UploadOnce(app, folder);

            Assert.NotNull(sent.NodeId);
            var records = app.Resolve<IManualUploadDatabase>().GetAll().Where(r => r.Path.StartsWith(folder)).ToList();
            // Only the folder and beach.jpg have records; map.pdf gets none, so this job does not
            // send the PDF.
            Assert.Equal(new[] { folder, Path.Combine(folder, "beach.jpg") }, records.Select(r => r.Path).OrderBy(p => p));
            Assert.All(records, r => Assert.Equal("ManualUpload", r.ScheduleId));
        }

        [Fact]
        public async Task ALargeVideoIsSentInPartsAndCompleted()
        {
            // Files over 4 KB go in parts (the remote setting); the progress check completes them.
            using var app = await Started(_server, "{\"ManualUploadPollIntervalInSeconds\":1,\"MultipartUploadMinSizeInBytes\":4096,\"CheckProgressPollTimeInSeconds\":1}");
            // The check-progress worker polls every CheckProgressPollTimeInSeconds, which is 1
            // second in the settings above.
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<Amazon.CloudDrive.Services.MultipartUpload.CheckProgressWorker>());
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Film " + Guid.NewGuid().ToString("N"))).FullName;
            // 20,000 bytes, each i*7 cut to a byte (for example, i=37 gives 259, stored as 3).
            // This is well over the 4,096-byte threshold, so the file goes in parts.
            var video = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "long.mov"), video);

            await UploadOnce(app, folder);

            var sent = app.Resolve<IManualUploadDatabase>().GetAll().Single(r => r.Path.EndsWith("long.mov"));
            // The server's bytes for the node must equal the file exactly, so the parts were
            // joined in order.
            Assert.Equal(video, await Download(sent.NodeId));
        }

        [Fact]
        public async Task PausingAllTransfersPausesTheQueuesAndTheBackupsAndResumingUndoesIt()
        {
            using var app = await Started(_server);
            var wsm = app.Resolve<IWorkersStateMachine>();
            // The event bus's handlers, as the start runs them (the pause-all-backups intent).
            Assert.True(await wsm.AddAndStart<Amazon.CloudDrive.Services.Events.EventHandlerWorker>());
            var schedules = app.Resolve<ISchedulesManager>();
            // A schedule must exist so the pause has a backup to mark as paused.
            Assert.True(schedules.SaveScheduleRecord(new ScheduleRecord { LocalPath = app.Folder, DestinationNodeId = "somewhere" }));

            Assert.True(await wsm.PauseAll(PauseSource.UserPaused));
            // The schedules are not yet paused when PauseAll returns, so the test polls for them
            // before it checks the worker states.
            await DataContainer.WaitUntil(() => schedules.ListSchedules(isPaused: true).Any());

            Assert.Equal(AggregatedWorkerState.Paused, wsm.GlobalState);
            // Each pausable worker records what paused it, here the user.
            Assert.All(wsm.WorkerStates.OfType<IPausableWorkerState>(), s => Assert.Equal(PauseSource.UserPaused, s.PauseSource));

            Assert.True(await wsm.ResumeAll(PauseSource.UserPaused));
            await DataContainer.WaitUntil(() => !schedules.ListSchedules(isPaused: true).Any());

            Assert.Equal(AggregatedWorkerState.Running, wsm.GlobalState);
            // After the resume, every worker reports Running, not only the pausable ones.
            Assert.All(wsm.WorkerStates, s => Assert.Equal(AggregatedWorkerState.Running, s.State));
        }

        [Fact]
        public async Task ACloudFolderIsRestoredIntoAChosenFolderRetriedAfterAFailureAndCleared()
        {
            using var app = await Started(_server);
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Album " + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "one.jpg"), "photo one");
            File.WriteAllText(Path.Combine(folder, "two.mov"), "video two");
            var cloudFolder = await UploadOnce(app, folder);
            var restoreTo = Directory.CreateDirectory(Path.Combine(app.Folder, "Restored")).FullName;
            // Under the download folder the worker names inside the chosen one; a file in the way
            // of the album's folder makes the first try fail.
            var restored = Path.Combine(app.Resolve<ManualDownloaderWorker>().GetLocalPath(restoreTo), Path.GetFileName(folder));
            // A file sits at the exact path the album's folder needs, so the downloader cannot
            // create the folder there.
            Directory.CreateDirectory(Path.GetDirectoryName(restored));
            File.WriteAllText(restored, "in the way");
            var downloads = app.Resolve<Amazon.CloudDrive.Database.ManualDownload.IManualDownloadDatabase>();

            await app.Resolve<IManualDownloadService>().DownloadNodes(new[] { cloudFolder.NodeId }, restoreTo);
            // The wait ends only when an error is recorded and nothing is left to process, so
            // RetryErrored finds a finished run that failed.
            await DataContainer.WaitUntil(() => downloads.CountAll(TransferStatus.Errored) > 0 && downloads.GetRemainingFilesAndFoldersCount() == 0);
            // With the blocking file removed, the retry can create the folder.
            File.Delete(restored);
            app.Resolve<IManualDownloadService>().RetryErrored();

            await DataContainer.WaitUntil(() => File.Exists(Path.Combine(restored, "one.jpg")) && File.Exists(Path.Combine(restored, "two.mov")));
            Assert.Equal("photo one", File.ReadAllText(Path.Combine(restored, "one.jpg")));
            Assert.Equal("video two", File.ReadAllText(Path.Combine(restored, "two.mov")));
            // The files can exist on disk before the queue is empty, so the test waits again
            // before it clears.
            await DataContainer.WaitUntil(() => downloads.GetRemainingFilesAndFoldersCount() == 0);
            // Clear, once the window's confirmation is given.
            downloads.ClearProcessed();
            // No rows are left after ClearProcessed, so every download had been processed.
            Assert.Equal(0, downloads.CountAll());
        }

        [Fact]
        public async Task ARestoredFolderHasItsNestedFilesQueuedWhenTheRestoreCallReturns()
        {
            // Sent from another machine, so this one reads the folder's children from the cloud.
            string folderNodeId;
            // Only folderNodeId leaves this block; the sender's container is disposed before the
            // restoring one is built.
            using (var sender = await Started(_server))
            {
                var folder = Directory.CreateDirectory(Path.Combine(sender.Folder, "Nested " + Guid.NewGuid().ToString("N"))).FullName;
                var deep = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "inner")).FullName, "deep.jpg");
                File.WriteAllText(deep, "deep photo");
                var uploads = sender.Resolve<IManualUploadDatabase>();
                sender.Resolve<IEnumerationService>().EnumerateOneTimeBackupUploadPaths(new[] { folder });
                // The wait targets deep.jpg, the file nested two levels below the uploaded folder.
                await DataContainer.WaitUntil(() => uploads.GetAll().Any(r => r.Path == deep && r.Status == TransferStatus.Completed));
                folderNodeId = uploads.GetAll().Single(r => r.Path == folder).NodeId;
            }
            using var app = await Started(_server);
            var restoreTo = Directory.CreateDirectory(Path.Combine(app.Folder, "Restored")).FullName;

            await app.Resolve<IManualDownloadService>().DownloadNodes(new[] { folderNodeId }, restoreTo);

            // There is no waiting here: when DownloadNodes returns, the worker is no longer
            // enumerating and the nested file's record is already in the download database.
            Assert.False(app.Resolve<ManualDownloaderWorker>().IsEnumerating);
            Assert.Contains(app.Resolve<Amazon.CloudDrive.Database.ManualDownload.IManualDownloadDatabase>().GetAll(), r => r.Path.EndsWith(Path.Combine("inner", "deep.jpg")));
        }

        [Fact]
        public async Task TheCloudsRootIsRestoredIntoTheDownloadFolderItself()
        {
            using var app = await Started(_server);
            var name = "root-" + Guid.NewGuid().ToString("N") + ".txt";
            var bytes = System.Text.Encoding.UTF8.GetBytes("at the root");
            // No parent is set on the request, and the test later finds the file among the root's
            // children.
            var request = new UploadRequest { Name = name, FileSize = bytes.Length, Kind = "FILE", Method = System.Net.Http.HttpMethod.Post };
            // The expected MD5 is the lowercase hex of the same bytes that are uploaded.
            Assert.True((await app.Resolve<ICloudDriveService>().UploadFile<UploadResponseNode>(request, new MemoryStream(bytes), Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes)))).IsSuccessStatusCode);
            var root = await app.Resolve<INodeService>().GetRootNode();
            var restoreTo = Directory.CreateDirectory(Path.Combine(app.Folder, "Restored")).FullName;

            // As the restore tab starts it with the root chosen in its folder list.
            await app.Resolve<IManualDownloadService>().DownloadNodes(new[] { root.NodeId }, restoreTo);

            // Restoring the root puts its children straight into the worker's download folder for
            // restoreTo, with no folder for the root itself.
            var restored = Path.Combine(app.Resolve<ManualDownloaderWorker>().GetLocalPath(restoreTo), name);
            await DataContainer.WaitUntil(() => File.Exists(restored));
            Assert.Equal("at the root", File.ReadAllText(restored));
        }

        [Fact]
        public void AFolderAPhotoAndItsSidecarSentOnceCountTwoOtherFilesAndThreeInAll()
        {
            using var app = new DataContainer();
            var folder = Path.Combine(app.Folder, "Raw");
            // The cast exposes Write, so rows are inserted directly without any worker.
            var uploads = (ManualUploadDatabase)app.Resolve<IManualUploadDatabase>();
            // The folder (no kind) and the sidecar are two database rows of the other files.
            foreach (var (path, kind) in new[] { (folder, ContentType.None), (Path.Combine(folder, "beach.jpg"), ContentType.Image), (Path.Combine(folder, "beach.xmp"), ContentType.Sidecar) })
            {
                // The folder row gets TargetType.Folder and the others get File; every row is
                // already Completed.
                uploads.Write(conn => conn.Insert(new UploadRecord { Path = path, ScheduleId = "ManualUpload", ContentType = kind, Status = TransferStatus.Completed, TargetType = kind == ContentType.None ? TargetType.Folder : TargetType.File }));
            }
            var state = app.Resolve<Amazon.CloudDrive.Infrastructure.State.Transfer.IGlobalBackupTransferState>();

            // Refresh recomputes the totals from the rows written above.
            state.Refresh();

            // Trace: the folder and the .xmp sidecar count as other files, giving 2; the image
            // brings the completed total to 3.
            Assert.Equal(2, state.OneTimeBackupTransferState.OtherStats.CompletedCount);
            Assert.Equal(3, state.OneTimeBackupTransferState.Stats.CompletedCount);
        }

        private async Task<byte[]> Download(string nodeId)
        {
            // A plain HttpClient reads the content straight from the local server, outside the
            // app, sending the fixture's token in the x-amz-access-token header.
            using var client = new System.Net.Http.HttpClient();
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, _server.BaseUrl + "/content.drive.example/v2/download/signed/" + nodeId);
            request.Headers.Add("x-amz-access-token", await _server.GetTokenAsync());
            using var response = await client.SendAsync(request);
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
