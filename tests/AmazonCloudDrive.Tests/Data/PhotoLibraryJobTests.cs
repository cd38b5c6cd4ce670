using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    // Backing up the Photos library as the program joins it: the library folder chosen as a
    // backup, read through the Photos framework's stand-in, the local server as the cloud.
    [Collection(DataJobsCollection.Name)]
    public class PhotoLibraryJobTests
    {
        private readonly LocalServerFixture _server;

        public PhotoLibraryJobTests(LocalServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task ABackedUpPicturesFolderSendsThePhotosLibrarysOriginalsButHoldsBackLikelyCopies()
        {
            using var app = new DataContainer(_server);
            // The Pictures folder, and in it the system library where Photos keeps it: originals,
            // and the thumbnails and database it makes of them.
            var pictures = Path.Combine(app.Folder, "Pictures");
            var library = Path.Combine(pictures, "Photos Library.photoslibrary");
            var original = Path.Combine(library, "originals", "A", "IMG_0001.jpg");
            var thumbnail = Path.Combine(library, "resources", "derivatives", "A", "IMG_0001_thumb.jpg");
            // A HEIC that holds JPEG data: likely a copy the phone app sent already.
            var copy = Path.Combine(library, "originals", "B", "IMG_0002.heic");
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.WriteAllBytes(copy, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });
            foreach (var file in new[] { original, thumbnail, Path.Combine(library, "database", "Photos.sqlite") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, Path.GetFileName(file));
            }
            Assert.True(await app.Resolve<IServiceDetector>().CheckAvailability());
            var uploads = app.Resolve<IManualUploadDatabase>();

            await app.Resolve<IBackupScannerService>().CreateAndScanBackup(pictures);
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupScannerWorker>());
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupUploaderWorker>());
            await DataContainer.WaitUntil(() => uploads.GetAll().SingleOrDefault(r => r.Path == original)?.Status == TransferStatus.Completed);
            // Held back until the customer answers the duplicates prompt.
            await DataContainer.WaitUntil(() => uploads.GetAll().SingleOrDefault(r => r.Path == copy)?.Status == TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads);

            Assert.Equal(library, uploads.GetAll().Single(r => r.Path == original).PhotoLibraryPath);
            Assert.DoesNotContain(uploads.GetAll(), r => r.Path.StartsWith(Path.Combine(library, "resources")) || r.Path.Contains("database"));
            // The library's cloud folder keeps its name, space and all (Pictures/Photos Library.photoslibrary/originals/A).
            var cloud = app.Resolve<ICloudDriveDatabase>();
            var folder = cloud.GetParentFolder(cloud.GetParentFolder(cloud.GetParentFolder(uploads.GetAll().Single(r => r.Path == original).NodeId).NodeId).NodeId);
            Assert.Equal(Path.GetFileName(library), folder.Name);
            // The backup's view shows the library as a photo library, as it builds its items' tree.
            var tree = new AutoSaveNodeManager(new BindingOperations());
            var schedule = Assert.Single(app.Resolve<ISchedulesManager>().ListSchedules());
            tree.Rebuild(app.Resolve<IAutoSaveDatabase>().GetRecordsForScheduleId(schedule.ScheduleId).Select(r => new AutoSaveItem(r)), CancellationToken.None);
            Assert.True(tree.TryGetFolderNode(library, out var node));
            Assert.IsType<AutoSavePhotoLibraryNode>(node);
        }

        [Fact]
        public async Task AnotherLibraryIsReadFromItsMastersFolderOnly()
        {
            // Not the library the Photos framework reports: the fallback walks its contents folders.
            using var app = new DataContainer();
            var library = Path.Combine(app.Folder, "Old iPhoto Library.photoslibrary");
            var master = Path.Combine(library, "Masters", "2019", "DSC_1.jpg");
            foreach (var file in new[] { master, Path.Combine(library, "Thumbnails", "2019", "DSC_1.jpg") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "photo");
            }

            var walked = await app.Resolve<IFileSystemWalker>().Walk(library);

            var photo = Assert.IsType<PhotoLibraryFileSystemObject>(Assert.Single(walked, w => w.FileSystemObject?.TargetType == Amazon.CloudDrive.Services.TargetType.File).FileSystemObject);
            Assert.Equal((master, library), (photo.Path, photo.PhotoLibraryPath));
        }
    }
}
