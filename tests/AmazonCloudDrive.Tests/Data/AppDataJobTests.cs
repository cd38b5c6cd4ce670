using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews;
using Amazon.CloudDrive.UI.Intents;
using AmazonCloudDrive.Tests.Cloud;
using AppKit;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    // The upload database's jobs from the drive window, through the app's own container signed in
    // against the local server, its event handlers started as the start starts them.
    [Collection(AppContainer.Collection)]
    public class AppDataJobTests
    {
        private readonly LocalServerFixture _server;

        public AppDataJobTests(LocalServerFixture server)
        {
            _server = server;
        }

        private async Task<EventHandlerWorker> StartAsync()
        {
            await AppContainer.SignInAsync(_server);
            var handlers = AppContainer.Resolve<EventHandlerWorker>();
            await handlers.Start();
            return handlers;
        }

        private static DriveMainView OpenDriveWindow()
        {
            App.EventService.Publish(new ShowDriveWindowIntent(Screen.Backup, DriveWindowLaunchSource.FromNavMenu));
            DriveMainView view = null;
            WaitUntil(() => (view = NSApplication.SharedApplication.Windows.Where(w => w.IsVisible).Select(w => w.ContentViewController).OfType<DriveMainViewController>().LastOrDefault()?.View) != null);
            return view;
        }

        [Fact]
        public async Task ABackupRemovedFromItsRowMenuIsGone()
        {
            var handlers = await StartAsync();
            var schedules = AppContainer.Resolve<ISchedulesManager>();
            var folder = Directory.CreateTempSubdirectory("removed-backup").FullName;
            try
            {
                Assert.True(schedules.SaveScheduleRecord(new ScheduleRecord { LocalPath = folder, DestinationNodeId = "somewhere", ContentFilter = ContentFilter.Everything }));
                var view = OpenDriveWindow();
                ScheduledBackupItemView row = null;
                var table = Descendants(view).OfType<NSTableView>().Single(t => t.Identifier == "BackupView_ScheduledBackupsList_Table");
                ScheduledBackupItemView Row() => Enumerable.Range(0, (int)table.RowCount).Select(i => table.GetView(0, i, true)).OfType<ScheduledBackupItemView>().FirstOrDefault(r => Shows(r, folder));
                WaitUntil(() => (row = Row()) != null);

                // The confirm is answered Yes.
                row.Menu.Items.Single(i => i.Identifier == "BackupView_StopBackup_Button").PerformAction();

                WaitUntil(() => schedules.ListSchedules().All(s => s.LocalPath != folder));
                WaitUntil(() => Row() == null);
            }
            finally
            {
                await handlers.Stop();
                schedules.ListSchedules().Where(s => s.LocalPath == folder).ToList().ForEach(s => schedules.DeleteScheduleRecord(s));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task OneTimeBackupDetailsOpenWithItsErrors()
        {
            var handlers = await StartAsync();
            var uploads = AppContainer.Resolve<IManualUploadDatabase>();
            var record = new UploadRecord { Path = Path.Combine(Path.GetTempPath(), "errored-" + Guid.NewGuid().ToString("N") + ".jpg"), Size = 1000, Status = TransferStatus.Errored, TargetType = TargetType.File, ScheduleId = "ManualUpload" };
            try
            {
                uploads.SaveUploadRecord(record);
                var view = OpenDriveWindow();
                OneTimeBackupItemView row = null;
                WaitUntil(() => (row = Descendants(view).OfType<OneTimeBackupItemView>().FirstOrDefault()) != null);

                row.Menu.Items.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_scheduletab_viewdetails_button).PerformAction();

                WaitUntil(() => Descendants(view).OfType<OneTimeBackupDetailsView>().Any(d => Descendants(d).OfType<ErrorBannerView>().Any()));
            }
            finally
            {
                await handlers.Stop();
                uploads.DeleteUploadRecord(record);
            }
        }

        [Fact]
        public async Task TwoFilesWhoseNamesClashInOneCloudFolderReachTheNameConflictPath()
        {
            var handlers = await StartAsync();
            var schedules = AppContainer.Resolve<ISchedulesManager>();
            var wsm = AppContainer.Resolve<IWorkersStateMachine>();
            var folder = Directory.CreateTempSubdirectory("name-clash").FullName;
            // The cloud compares names without case: the second of these two is refused.
            File.WriteAllText(Path.Combine(folder, "photo.jpg"), "one photo");
            File.WriteAllText(Path.Combine(folder, "PHOTO.jpg"), "another photo");
            var conflicts = new List<ResolveScheduleNameConflictsEvent>();
            using var seen = App.EventService.OfType<ResolveScheduleNameConflictsEvent>().Subscribe(e => { lock (conflicts) { conflicts.Add(e); } });
            try
            {
                var destination = await AppContainer.Resolve<IBackupPathMapper>().GetOrCreateBackupDestination(new[] { "Clash " + Guid.NewGuid().ToString("N") }, throwOnFailure: true);
                Assert.True(schedules.SaveScheduleRecord(new ScheduleRecord { LocalPath = folder, DestinationNodeId = destination.NodeId, ContentFilter = ContentFilter.Everything }));
                var schedule = schedules.ListSchedules().Single(r => r.LocalPath == folder);
                Assert.True(await wsm.AddAndStart<BackupScannerWorker>());
                Assert.True(await wsm.AddAndStart<BackupUploaderWorker>());
                AppContainer.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(schedule, BackupScanType.QuickScan) { DeferUploads = false });

                WaitUntil(() => { lock (conflicts) { return conflicts.Any(e => e.ScheduleId == schedule.ScheduleId && e.CountOfConflicts == 1); } });
            }
            finally
            {
                await handlers.Stop();
                await wsm.Stop<BackupUploaderWorker>();
                await wsm.Stop<BackupScannerWorker>();
                schedules.ListSchedules().Where(s => s.LocalPath == folder).ToList().ForEach(s => schedules.DeleteScheduleRecord(s));
                Directory.Delete(folder, true);
            }
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(40);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                System.Threading.Thread.Sleep(20);
            }

            Assert.True(condition());
        }

        private static bool Shows(NSView row, string folder) =>
            Descendants(row).OfType<NSTextField>().Any(f => f.StringValue.Contains(Path.GetFileName(folder)));

        private static IEnumerable<NSView> Descendants(NSView view) => view.Subviews.SelectMany(v => Descendants(v).Prepend(v));
    }
}
