using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using AppMode = Amazon.CloudDrive.Infrastructure.AppMode;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.IconOverlays;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using AmazonCloudDrive.Tests.EndToEnd;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.Resources;
using Foundation;
using AppKit;
using Xunit;

namespace AmazonCloudDrive.Tests.Sync
{
    // The legacy sync folder through the running app against the local server: with sync turned
    // on for an existing folder, the photo in it is uploaded and a file uploaded straight to the
    // cloud is downloaded into it, both with their records synced; a photo put in it later goes up;
    // a local rename and a move into a new folder follow in the cloud, a cloud rename and trash in it;
    // a local delete trashes the node, and nothing comes back; a folder turned off and on again.
    [Collection(UploadListDownloadTests.Collection)]
    public class SyncFolderEndToEndTests : IClassFixture<LocalServerFixture>, IDisposable
    {
        private static readonly byte[] Photo = Convert.FromBase64String("/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=");

        // Another photo (one more byte): the same bytes would be taken for the same file.
        private static readonly byte[] CloudPhoto = Photo.Append((byte)0).ToArray();

        private readonly LocalServerFixture _server;

        public SyncFolderEndToEndTests(LocalServerFixture server) => _server = server;

        private static async Task<T> Until<T>(Func<Task<T>> get, DateTime deadline) where T : class
        {
            var value = await get();
            while (value == null && DateTime.UtcNow < deadline)
            {
                await Task.Delay(200);
                value = await get();
            }

            Assert.NotNull(value);
            return value;
        }

        [Fact]
        public async Task WithSyncEnabledALocalPhotoIsUploadedAndACloudFileIsDownloaded()
        {
            var home = Directory.CreateTempSubdirectory("clouddrive-home").FullName;
            // The customer picked an existing folder holding a photo, and a photo is already in the cloud.
            var folder = Directory.CreateDirectory(Path.Combine(home, "Amazon Drive")).FullName;
            var local = Path.Combine(folder, "local.jpg");
            File.WriteAllBytes(local, Photo);
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _server.GetTokenAsync());
                var content = new ByteArrayContent(CloudPhoto);
                content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                (await client.PostAsync(_server.BaseUrl + "/content.drive.example/cdproxy/v2/upload?name=cloud.jpg", content)).EnsureSuccessStatusCode();
            }

            var start = await StartWithSync(home, folder);
            var deadline = DateTime.UtcNow.AddSeconds(90);

            var cloud = Locator.Current.GetService<ICloudDriveService>();
            var root = await Locator.Current.GetService<ICloudDriveStorageService>().GetRootFolder();
            var uploaded = await Until(async () => (await cloud.ListChildren(root.NodeId)).Data?.Data?.FirstOrDefault(n => n.Name == "local.jpg" && n.Status == "AVAILABLE"), deadline);
            var downloaded = Path.Combine(folder, "cloud.jpg");
            await Until(() => Task.FromResult(File.Exists(downloaded) && File.ReadAllBytes(downloaded).SequenceEqual(CloudPhoto) ? downloaded : null), deadline);

            var db = Locator.Current.GetService<IFilesSyncDatabase>();
            await Until(() => Task.FromResult(db.GetFileByLocalPath(local) is { Status: SyncStatus.Synced } r && r.NodeId == uploaded.NodeId ? r : null), deadline);
            await Until(() => Task.FromResult(db.GetFileByLocalPath(downloaded) is { Status: SyncStatus.Synced } r ? r : null), deadline);

            // A photo put in the folder while the app runs goes up too (a third photo, one more byte).
            // Moved in whole, as a finished file comes (one written in place can be seen empty at its creation).
            File.WriteAllBytes(Path.Combine(home, "later.jpg"), CloudPhoto.Append((byte)0).ToArray());
            File.Move(Path.Combine(home, "later.jpg"), Path.Combine(folder, "later.jpg"));
            var later = await Until(async () => (await cloud.ListChildren(root.NodeId)).Data?.Data?.FirstOrDefault(n => n.Name == "later.jpg" && n.Status == "AVAILABLE"), deadline);

            // A local rename renames the cloud node. A photo moved into a new local folder, with a
            // new photo beside it, ends in a new cloud folder of that name.
            File.Move(local, Path.Combine(folder, "renamed.jpg"));
            await Until(async () => (await cloud.GetNode(uploaded.NodeId)).Data is { Name: "renamed.jpg", Status: "AVAILABLE" } n ? n : null, deadline);
            var album = Directory.CreateDirectory(Path.Combine(folder, "Album")).FullName;
            File.Move(Path.Combine(folder, "later.jpg"), Path.Combine(album, "later.jpg"));
            File.WriteAllBytes(Path.Combine(home, "new.jpg"), CloudPhoto.Append((byte)1).ToArray());
            File.Move(Path.Combine(home, "new.jpg"), Path.Combine(album, "new.jpg"));
            var albumNode = await Until(async () => (await cloud.ListChildren(root.NodeId)).Data?.Data?.FirstOrDefault(n => n.Name == "Album" && n.Status == "AVAILABLE"), deadline);
            await Until(async () => (await cloud.GetNode(later.NodeId)).Data is { Name: "later.jpg" } n && n.Parents.SequenceEqual(new[] { albumNode.NodeId }) ? n : null, deadline);
            await Until(() => Task.FromResult(new[] { album, Path.Combine(album, "later.jpg"), Path.Combine(album, "new.jpg") }
                .All(p => db.GetFileByLocalPath(p) is { Status: SyncStatus.Synced }) && db.GetFileByLocalPath(album).NodeId == albumNode.NodeId ? album : null), deadline);

            // The badges, set up at the start, follow the records.
            var badges = Locator.Current.GetService<IIconOverlayService>();
            // Asked before their start task has run, the badges throw.
            SyncStatus? Badge(string path) { try { return badges.GetStatus(path); } catch (NullReferenceException) { return null; } }
            await Until(() => Task.FromResult(Badge(Path.Combine(album, "new.jpg")) == SyncStatus.Synced ? album : null), deadline);

            // A cloud rename and a cloud trash (made on the server) reach the folder.
            Assert.True((await cloud.PatchNode(db.GetFileByLocalPath(downloaded).NodeId, new RenameNodeChanges { name = "cloud2.jpg" })).IsSuccessStatusCode);
            Assert.True((await cloud.TrashNode(uploaded.NodeId)).IsSuccessStatusCode);
            await Until(() => Task.FromResult(File.Exists(Path.Combine(folder, "cloud2.jpg")) && !File.Exists(downloaded) && !File.Exists(Path.Combine(folder, "renamed.jpg")) ? folder : null), deadline);

            await Finish(start);
        }

        [Fact]
        public async Task ALocalDeleteTrashesTheNodeAndTheRecordStaysGone()
        {
            // Four synced photos deleted one after another: each node goes to the trash, and none
            // comes back (no record, no download, no new node).
            var home = Directory.CreateTempSubdirectory("clouddrive-home").FullName;
            var folder = Directory.CreateDirectory(Path.Combine(home, "Amazon Drive")).FullName;
            var paths = Enumerable.Range(0, 4).Select(i => Path.Combine(folder, $"delete{i}.jpg")).ToArray();
            for (var i = 0; i < paths.Length; i++)
            {
                File.WriteAllBytes(paths[i], Photo.Append((byte)(10 + i)).ToArray());
            }

            var start = await StartWithSync(home, folder);
            var deadline = DateTime.UtcNow.AddSeconds(90);
            var db = Locator.Current.GetService<IFilesSyncDatabase>();
            var cloud = Locator.Current.GetService<ICloudDriveService>();
            // A download of a trashed node would bring its file back, if only for a while.
            var back = 0;
            using var watcher = new FileSystemWatcher(folder) { EnableRaisingEvents = true };
            watcher.Created += (_, e) => back += e.Name.StartsWith("delete") ? 1 : 0;
            watcher.Renamed += (_, e) => back += e.Name.StartsWith("delete") ? 1 : 0;
            foreach (var path in paths)
            {
                var nodeId = (await Until(() => Task.FromResult(db.GetFileByLocalPath(path) is { Status: SyncStatus.Synced } r ? r : null), deadline)).NodeId;
                File.Delete(path);
                await Until(async () => (await cloud.GetNode(nodeId)).Data is { Status: "TRASH" } n ? n : null, deadline);
            }

            await Task.Delay(TimeSpan.FromSeconds(5));
            Assert.All(paths, p => Assert.True(!File.Exists(p) && db.GetFileByLocalPath(p) == null));
            Assert.Equal(0, back);
            var root = await Locator.Current.GetService<ICloudDriveStorageService>().GetRootFolder();
            Assert.DoesNotContain((await cloud.ListChildren(root.NodeId)).Data.Data, n => n.Name.StartsWith("delete") && n.Status == "AVAILABLE");
            await Finish(start);
        }

        [Fact]
        public async Task AFolderTurnedOffKeepsTheUsersFilesAndTurnedOnAgainSyncsWhatCameMeanwhile()
        {
            // A synced folder also holds a note of the user's (never uploaded). Turned off (as the
            // preferences' OK does), it stays on disk for the note; a photo put in it does not go up
            // and one added in the cloud does not come down. Turned on again, both cross.
            var home = Directory.CreateTempSubdirectory("clouddrive-home").FullName;
            var album = Directory.CreateDirectory(Path.Combine(home, "Amazon Drive", "Turned")).FullName;
            File.WriteAllText(Path.Combine(album, "note.txt"), "mine");
            File.WriteAllBytes(Path.Combine(album, "synced.jpg"), Photo.Append((byte)30).ToArray());
            var start = await StartWithSync(home, Path.GetDirectoryName(album));
            var deadline = DateTime.UtcNow.AddSeconds(90);
            var db = Locator.Current.GetService<IFilesSyncDatabase>();
            var cloud = Locator.Current.GetService<ICloudDriveService>();
            await Until(() => Task.FromResult(new[] { album, Path.Combine(album, "synced.jpg"), Path.Combine(album, "note.txt") }.All(p => db.GetFileByLocalPath(p) is { Status: SyncStatus.Synced }) ? album : null), deadline);
            var node = Locator.Current.GetService<ICloudDriveDatabase>().GetNodeByNodeId(db.GetFileByLocalPath(album).NodeId);
            var selective = Locator.Current.GetService<ISelectiveSyncService>();

            await selective.UpdateNode(node, false);
            await Until(() => Task.FromResult(db.GetFileByLocalPath(album) is { Status: SyncStatus.Ignored } r ? r : null), deadline);
            File.WriteAllBytes(Path.Combine(home, "mine.jpg"), Photo.Append((byte)31).ToArray());
            File.Move(Path.Combine(home, "mine.jpg"), Path.Combine(album, "mine.jpg"));
            var bytes = CloudPhoto.Append((byte)32).ToArray();
            await cloud.UploadFile<UploadResponseNode>(new UploadRequest { Name = "cloud.jpg", FileSize = bytes.Length, Kind = "FILE", ParentNodeId = node.NodeId, Method = HttpMethod.Post },
                new MemoryStream(bytes), Convert.ToHexStringLower(MD5.HashData(bytes)));
            await Task.Delay(TimeSpan.FromSeconds(5));
            Assert.True(File.Exists(Path.Combine(album, "note.txt")) && !File.Exists(Path.Combine(album, "cloud.jpg")));
            Assert.DoesNotContain((await cloud.ListChildren(node.NodeId)).Data.Data, n => n.Name == "mine.jpg");

            await selective.UpdateNode(node, true);
            await Until(() => Task.FromResult(File.Exists(Path.Combine(album, "cloud.jpg")) ? album : null), deadline);
            await Until(async () => (await cloud.ListChildren(node.NodeId)).Data?.Data?.FirstOrDefault(n => n.Name == "mine.jpg" && n.Status == "AVAILABLE"), deadline);
            await Finish(start);
        }

        // A first start in a new home with sync turned on for the folder: the container, folders
        // and logger as the app's start sets them up, then the start's tasks, once signed in.
        private static async Task<Task> StartWithSync(string home, string folder)
        {
            Environment.SetEnvironmentVariable("HOME", home);
            var storage = Directory.CreateDirectory(Path.Combine(home, "Library", "Application Support", "CloudDrive")).FullName;
            File.WriteAllText(Path.Combine(storage, "app-settings.json"),
                "{\"CanEnableSync\": true, \"SyncPollIntervalInSeconds\": 1, \"SyncReconciliationPollIntervalInSeconds\": 2, \"CloudDriveGetChangesTimeInSeconds\": 1, \"FileScannerPollIntervalInSeconds\": 1, \"FolderStatusUpdateIntervalInSeconds\": 2}");
            foreach (var field in typeof(App).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name.StartsWith("_") && f.FieldType.IsInterface))
            {
                field.SetValue(null, null);
            }
            // The start's tasks read the mode from this start's customer settings, not an earlier container's.
            typeof(StartupExtensions).GetField("_customerSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            // A first start (one before it in this process would make it a restart that skips the sign-in).
            FirstStart();

            // What the app's start does through NSApplication when it is the entry assembly: libSystem is this machine's libc.
            try
            {
                NativeLibrary.SetDllImportResolver(typeof(App).Assembly, (name, _, _) => name.EndsWith("libSystem.dylib") ? NativeLibrary.Load("libc.so.6") : IntPtr.Zero);
            }
            catch (InvalidOperationException)
            {
            }

            var args = StartupContext.Parse(new string[0]);
            App.BootstrapStartup(args);
            App.BootstrapDependencyInjection();
            App.BootstrapDirectories();
            App.BootstrapLogger();

            // Sync is turned on as the onboarding does it: the folder and the Sync mode in the
            // customer's settings and on the onboarding's sync page (the first-run onboarding
            // saves its mode), as soon as they are there; the app sets the folder up itself.
            App.EventService.OfType<CustomerSettingsAvailableEvent>().Take(1).Subscribe(_ =>
            {
                var settings = Locator.Current.GetService<ICustomerSettings>();
                settings.SyncPath = folder;
                settings.AppMode |= AppMode.Sync;
                Locator.Current.GetService<OnboardingViewModel>().SyncPage.IsSyncEnabled = true;
            });
            var start = StartupTaskManager.Run(args);
            // Signed in once the customer's settings are registered (after the customer).
            await Until(() => Task.FromResult(Locator.Current.GetService<ICustomerSettings>()), DateTime.UtcNow.AddSeconds(90));
            return start;
        }

        // The first-run window waits for the customer; once it is closed the start runs to its end.
        private static async Task Finish(Task start)
        {
            foreach (var window in NSApplication.SharedApplication.Windows.Where(w => w.IsVisible))
            {
                window.PerformClose(null);
            }

            Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(30))));
        }

        private static void FirstStart() => typeof(StartupTaskManager).GetProperty(nameof(StartupTaskManager.HasRun)).SetValue(null, false);

        // The started app is stopped as AppShutdown.Quit does (its workers), with its timer.
        public void Dispose()
        {
            Locator.Current.GetService<IWorkersStateMachine>()?.StopAll().Wait();
            Locator.Current.GetService<TickTockTimer>()?.Dispose();
            FirstStart();
        }

        [Fact]
        public async Task OnceAllIsSyncedTheFoldersAndTheRootRollUpToSyncedForTheBadgesAndThePopup()
        {
            // A photo in a subfolder: once it is synced, the folder status rollup (every
            // FolderStatusUpdateIntervalInSeconds) reports the folder and the root Synced, the badge
            // service posts the folder's change, and the popup's sync row says all is synced.
            var home = Directory.CreateTempSubdirectory("clouddrive-home").FullName;
            var folder = Path.Combine(home, "Amazon Drive");
            var subfolder = Directory.CreateDirectory(Path.Combine(folder, "Rollup")).FullName;
            File.WriteAllBytes(Path.Combine(subfolder, "photo.jpg"), Photo.Append((byte)20).ToArray());
            var posted = false;
            NSDistributedNotificationCenter.DefaultCenter.AddObserver("BulkFolderStatusChangedNotification", _ => posted = true);

            var start = await StartWithSync(home, folder);
            var deadline = DateTime.UtcNow.AddSeconds(90);
            var db = Locator.Current.GetService<IFilesSyncDatabase>();
            await Until(() => Task.FromResult(db.GetFileByLocalPath(Path.Combine(subfolder, "photo.jpg")) is { Status: SyncStatus.Synced } r ? r : null), deadline);
            await Until(() => Task.FromResult(db.GetSyncRootFileRecord() is { ReportedStatus: SyncStatus.Synced } &&
                db.GetFileByLocalPath(subfolder) is { ReportedStatus: SyncStatus.Synced } && posted ? folder : null), deadline);
            Assert.Equal(SyncStatus.Synced, Locator.Current.GetService<IIconOverlayService>().GetStatus(subfolder));
            var row = Locator.Current.GetService<SyncStateRowViewModel>();
            await Until(() => Task.FromResult(row.StatusText == Strings.clouddrive_desktop_statuspopup_synccomplete ? row : null), deadline);
            await Finish(start);
        }
    }
}
