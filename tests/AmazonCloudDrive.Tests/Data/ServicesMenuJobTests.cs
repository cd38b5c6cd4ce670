/*
 * Drives a Services-menu backup through the app's container. The first test starts the scanner and
 * uploader workers and runs the startup task for context-menu paths. It then hands a folder to the
 * services provider on a pasteboard and waits until its file's upload record is completed and a
 * single schedule exists for the folder. The second test calls ContextMenuHelper with a folder
 * inside one that already has a schedule, and checks that no second schedule is added. Both tests
 * run alone in the collection and share its local server.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.StartupTasks;
using AppKit;
using Foundation;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    // Back up from the Finder's Services menu as the program joins it: the app's services
    // provider reads the pasteboard, the start's task adds the backup, the local server as the cloud.
    [Collection(DataJobsCollection.Name)]
    public class ServicesMenuJobTests
    {
        private readonly LocalServerFixture _server;

        public ServicesMenuJobTests(LocalServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task AFolderHandedOverByTheServicesMenuIsBackedUpToTheCloud()
        {
            using var app = new DataContainer(_server);
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Holiday")).FullName;
            File.WriteAllText(Path.Combine(folder, "sea.jpg"), "the sea");
            // The test fails here unless the service reports itself reachable before any worker
            // starts.
            Assert.True(await app.Resolve<IServiceDetector>().CheckAvailability());
            var wsm = app.Resolve<IWorkersStateMachine>();
            Assert.True(await wsm.AddAndStart<BackupScannerWorker>());
            Assert.True(await wsm.AddAndStart<BackupUploaderWorker>());
            await app.Resolve<ProcessContextMenuPathsTask>().Run(StartupContext.Parse(new string[0]));

            // As the OS calls the provider AppDelegate sets with what Finder put on the pasteboard.
            NSApplication.SharedApplication.ServicesProvider = Locator.Current.GetService<AddBackupFromMacContextMenu>();
            var pasteboard = new NSPasteboard();
            // The pasteboard declares both a file-URL type and the filenames type, and the folder
            // path is written as a property-list array under the filenames type.
            pasteboard.DeclareTypes(new[] { "public.file-url", NSPasteboard.NSFilenamesType }, null);
            pasteboard.SetPropertyListForType(NSArray.FromObjects(folder), NSPasteboard.NSFilenamesType);
            // AddBackup takes its error argument by reference, so it needs a variable; the
            // variable starts at 0.
            nint error = 0;
            ((AddBackupFromMacContextMenu)NSApplication.SharedApplication.ServicesProvider).AddBackup(pasteboard, new NSString(""), ref error);

            var uploads = app.Resolve<IManualUploadDatabase>();
            await DataContainer.WaitUntil(() => uploads.GetAll().SingleOrDefault(r => r.Path == Path.Combine(folder, "sea.jpg"))?.Status == TransferStatus.Completed);
            Assert.Equal(folder, Assert.Single(app.Resolve<ISchedulesManager>().ListSchedules()).LocalPath);
        }

        [Fact]
        public async Task AFolderInsideABackedUpOneIsNotAddedAgain()
        {
            using var app = new DataContainer();
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Holiday", "Day 1")).FullName;
            var schedules = app.Resolve<ISchedulesManager>();
            // The schedule covers the parent folder, "Holiday", so "Day 1" lies inside an existing
            // backup.
            Assert.True(schedules.SaveScheduleRecord(new ScheduleRecord { LocalPath = Path.GetDirectoryName(folder), DestinationNodeId = "somewhere" }));

            await app.Resolve<ContextMenuHelper>().AddBackup(folder);

            Assert.Single(schedules.ListSchedules());
        }
    }
}
