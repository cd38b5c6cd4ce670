/*
 * Runs the app's scheduled folder backup end to end inside a DataContainer. Each test resolves the
 * real services, starts the scanner, watcher and uploader workers through IWorkersStateMachine,
 * then polls the manual-upload database with DataContainer.WaitUntil until records reach the
 * expected TransferStatus. The shared LocalServerFixture answers the cloud calls, and Download and
 * Send talk to it directly, using the fixture's token, to check or alter what the workers sent.
 * Hardware events are pushed by reflection into the scanner worker's watcher subjects, and UI
 * answers are given by clicking NSButtons found in view trees. Several tests work on the databases
 * alone and build the container with no server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.AutoConnectWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using AppKit;
using Autofac;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Intervals;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    // Scheduled folder backup as the program joins it: the start's database task, the scanner,
    // watcher and uploader workers under the workers' state machine, the local server as the cloud.
    [Collection(DataJobsCollection.Name)]
    public class BackupJobTests
    {
        /// <summary>
        /// The collection fixture. Its BaseUrl, token and DataDir are what Download, Send and the
        /// reupdate test use, so every test in the class works against one server's state.
        /// </summary>
        private readonly LocalServerFixture _server;

        /// <summary>
        /// xUnit passes in the collection's fixture, the same object for every test in the class.
        /// </summary>
        public BackupJobTests(LocalServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task TheStartCreatesTheCustomersDatabasesOnceMigrated()
        {
            // This container is built without the server, since only the database files are
            // checked.
            using var app = new DataContainer();

            // The startup task runs with an empty argument list parsed into a StartupContext.
            await app.Resolve<InitializeDatabasesTask>().Run(StartupContext.Parse(new string[0]));

            // A subset: work left from an earlier class's container may open the schedules there too.
            var files = Directory.GetFiles(Path.Combine(app.Folder, "Databases")).Select(Path.GetFileName).ToHashSet();
            // Assert.Subset passes when all four files are present, even if other files sit beside
            // them.
            Assert.Subset(files, new HashSet<string> { "A1-cloud.db", "A1-download.db", "A1-sync.db", "A1-uploads.db" });
            // Opened again at the latest version: no migration step runs twice.
            new Amazon.CloudDrive.Database.CloudDrive.CloudDriveDatabase(app.Resolve<ICustomerInfo>(), app.Resolve<IAppInfo>());
        }

        [Fact]
        public async Task ABackedUpFolderSendsItsPhotosThenItsNewAndChangedOnesToTheCloud()
        {
            // The server is passed in here, so uploads and downloads reach the fixture.
            using var app = new DataContainer(_server);
            var pictures = Directory.CreateDirectory(Path.Combine(app.Folder, "Pictures")).FullName;
            File.WriteAllText(Path.Combine(pictures, "a.jpg"), "first photo");
            File.WriteAllText(Path.Combine(pictures, "notes.txt"), "not a photo");
            // Availability must be confirmed before the workers start. If the server can't be
            // reached, the test fails on this line instead of timing out in a WaitUntil below.
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            var wsm = app.Resolve<IWorkersStateMachine>();
            var uploads = app.Resolve<IManualUploadDatabase>();

            // This call creates the schedule that the Assert.Single below finds. It does so before
            // any worker runs.
            await app.Resolve<IBackupScannerService>().CreateAndScanBackup(pictures);
            // Each AddAndStart returns a bool. A worker that fails to start therefore fails the
            // test at its own line, not later in a wait.
            Assert.True(await wsm.AddAndStart<BackupWatcherWorker>());
            Assert.True(await wsm.AddAndStart<BackupScannerWorker>());
            Assert.True(await wsm.AddAndStart<BackupUploaderWorker>());
            // Exactly one schedule must exist. Its record is reused for the second scan request.
            var schedule = Assert.Single(app.Resolve<ISchedulesManager>().ListSchedules());
            // Each call re-reads all upload records, so the WaitUntil predicates see the workers'
            // latest writes. SingleOrDefault gives null while no record exists yet, and the ?. in
            // the predicates keeps that from throwing.
            UploadRecord Record(string name) => uploads.GetAll().SingleOrDefault(r => r.Path == Path.Combine(pictures, name));
            await DataContainer.WaitUntil(() => Record("a.jpg")?.Status == TransferStatus.Completed);

            // The photo is rewritten only after its first upload completed, so the change can be
            // told apart from the first send.
            File.WriteAllText(Path.Combine(pictures, "a.jpg"), "first photo, edited");
            // The time is taken after the edit is written. The a.jpg record's StatusChanged must
            // later pass it, which shows the quick scan touched the record again rather than
            // leaving the first upload's state.
            var edited = DateTimeOffset.Now;
            File.WriteAllText(Path.Combine(pictures, "b.jpg"), "second photo");
            // RequestScan is not awaited. Its effects are seen only through the polling below.
            app.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(schedule, BackupScanType.QuickScan) { DeferUploads = false });
            // The edited photo is queued again; the new one is sent.
            await DataContainer.WaitUntil(() => Record("b.jpg")?.Status == TransferStatus.Completed && Record("a.jpg").StatusChanged > edited);

            // Download reads the bytes the server holds for the node, so this checks the stored
            // content, not just the record's status.
            Assert.Equal("second photo", await Download(Record("b.jpg").NodeId));
            // notes.txt must have no record at all, not merely a record in some other status.
            Assert.Null(Record("notes.txt"));
        }

        [Fact]
        public async Task AScheduleIsPausedResumedGivenAnIntervalScannedNowAndRemoved()
        {
            using var app = new DataContainer(_server);
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Documents")).FullName;
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            var schedules = app.Resolve<ISchedulesManager>();
            var uploads = app.Resolve<IManualUploadDatabase>();
            // Only the scanner starts in this test. With no uploader, the count further down is of
            // records queued for the schedule, not of files sent.
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupScannerWorker>());
            // As the backup window saves a folder it was given, to a cloud folder of its own.
            var destination = await app.Resolve<IBackupPathMapper>().GetOrCreateBackupDestination(new[] { "Documents " + Guid.NewGuid().ToString("N") }, throwOnFailure: true);
            // Saving returns a bool, which is asserted as it is for every save in this class.
            Assert.True(schedules.SaveScheduleRecord(new ScheduleRecord { LocalPath = folder, DestinationNodeId = destination.NodeId, ContentFilter = ContentFilter.Everything }));
            var record = Assert.Single(schedules.ListSchedules());

            // Pausing must show up in the isPaused filter as this schedule's id, and resuming must
            // empty that filter again.
            schedules.UpdateSchedulePauseState(record, true);
            Assert.Equal(record.ScheduleId, Assert.Single(schedules.ListSchedules(isPaused: true)).ScheduleId);
            schedules.UpdateSchedulePauseState(record, false);
            Assert.Empty(schedules.ListSchedules(isPaused: true));

            // As the interval menu does it.
            var changed = (IMutableScheduleRecord)schedules.GetScheduleRecordById(record.ScheduleId);
            // BackupItemInterval turns the SixHours option into an interval expression, and its
            // string form is stored. If no expression is produced, the ?. leaves Interval null.
            changed.Interval = new BackupItemInterval(changed) { Option = IntervalOption.SixHours }.ConvertToIntervalExpression()?.ToString();
            Assert.True(schedules.SaveScheduleRecord(changed));
            // This is a round trip: a fresh BackupItemInterval built from the re-read record must
            // map the stored string back to SixHours.
            Assert.Equal(IntervalOption.SixHours, new BackupItemInterval(schedules.GetScheduleRecordById(record.ScheduleId)).Option);

            File.WriteAllText(Path.Combine(folder, "c.jpg"), "scanned now");
            // The scan is requested with the changed record, which now carries the interval.
            app.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(changed, BackupScanType.QuickScan) { DeferUploads = false });
            // Only records of TargetType.File are counted, so any record of another target type
            // for this schedule is left out of the 1.
            await DataContainer.WaitUntil(() => uploads.CountAll(record.ScheduleId, Amazon.CloudDrive.Services.TargetType.File) == 1);

            // DeleteScheduleRecord removes the schedule. The upload records left behind are
            // cleared by CleanupBackupAndUploadsTable, after which CountAll for the old schedule
            // id is 0.
            Assert.True(schedules.DeleteScheduleRecord(changed));
            uploads.CleanupBackupAndUploadsTable();
            Assert.Empty(schedules.ListSchedules());
            Assert.Equal(0, uploads.CountAll(record.ScheduleId));
        }

        [Fact]
        public async Task AFolderOnADriveThatIsGoneIsFlaggedAndNotScanned()
        {
            using var app = new DataContainer(_server);
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Camera")).FullName;
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            var drives = app.Resolve<Amazon.CloudDrive.Services.IExternalDriveService>();
            var schedules = app.Resolve<ISchedulesManager>();
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupScannerWorker>());
            // The scan in this test is expected to stop at the drive check, so this destination id
            // is never sent to the cloud.
            Assert.True(schedules.SaveScheduleRecord(new ScheduleRecord { LocalPath = folder, DestinationNodeId = "somewhere" }));
            var record = (IMutableScheduleRecord)Assert.Single(schedules.ListSchedules());
            // The folder's drive (diskutil's stand-in) is the machine's: no external drive id.
            Assert.False(drives.GetDetails(folder).IsExternal);
            // A folder on the machine's own drive is saved with no DriveIdentifier.
            Assert.Null(record.DriveIdentifier);

            // As if the folder had been on a memory card, since taken out.
            record.DriveIdentifier = "UUID-OF-A-CARD-TAKEN-OUT";
            // The saved identifier matches no mounted drive.
            Assert.True(schedules.SaveScheduleRecord(record));
            // No WaitUntil follows this request. The test therefore relies on the drive check
            // writing its error before RequestScan returns.
            app.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan));

            Assert.Equal(ScheduleError.ExternalDriveMissing, schedules.GetScheduleRecordById(record.ScheduleId).ErrorCode);
            // No upload record of any target type was created for the flagged schedule.
            Assert.Equal(0, app.Resolve<IManualUploadDatabase>().CountAll(record.ScheduleId));
        }

        [Fact]
        public async Task ACardWithNoBackupIsOfferedAndImportedOnceWhenImportNowIsTicked()
        {
            using var app = new DataContainer(_server);
            // A Volumes/CARD folder under the container's folder plays the volume path that the
            // arrival event reports.
            var card = Directory.CreateDirectory(Path.Combine(app.Folder, "Volumes", "CARD")).FullName;
            var photo = Path.Combine(card, "DSC_0001.jpg");
            File.WriteAllText(photo, "on the card");
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            // Auto-connect is turned on before the workers start, so the arrival below can open
            // the offer window.
            app.Resolve<Amazon.CloudDrive.ICustomerSettings>().EnableAutoConnect = true;
            var wsm = app.Resolve<IWorkersStateMachine>();
            // The event handler worker is started along with the scanner, here and in the /media
            // test, the two tests that wait for the auto-connect window.
            Assert.True(await wsm.AddAndStart<Amazon.CloudDrive.Services.Events.EventHandlerWorker>());
            Assert.True(await wsm.AddAndStart<BackupScannerWorker>());
            Assert.True(await wsm.AddAndStart<BackupUploaderWorker>());

            // The card mounted, as the scanner's hardware watcher reports a new volume (diskutil's
            // stand-in lists no removable disk).
            Reported(app, "_arrival").OnNext(new ObservableHardwareChangeWatcherArgs { Path = card, NewDetails = new DriveDetails { ExternalDriveIdentifier = "UUID-OF-A-CARD", Volume = card, FriendlyName = "CARD", IsExternal = true, IsRemovable = true } });
            // Open windows are polled until one of them holds an AutoConnectViewController.
            await DataContainer.WaitUntil(() => NSApplication.SharedApplication.Windows.Any(w => w.ContentViewController is AutoConnectViewController));
            // Last() picks the most recent such window when more than one is open.
            var view = NSApplication.SharedApplication.Windows.Select(w => w.ContentViewController).OfType<AutoConnectViewController>().Last().View;
            // Buttons are looked up by visible title across the whole view tree. Single throws if
            // a title is missing or appears twice.
            NSButton Button(string title) => Descendants(view).OfType<NSButton>().Single(b => b.Title == title);
            // The titles come from the localized Strings resources, so the lookups follow the
            // current resource text. This click ticks the one-time backup option before Start.
            Button(Strings.clouddrive_desktop_autoconnectwindow_onetimebackup).PerformClick(null);
            Button(Strings.clouddrive_desktop_start).PerformClick(null);

            var uploads = app.Resolve<IManualUploadDatabase>();
            // The card's photo must be sent through the same upload records that scheduled backups
            // use.
            await DataContainer.WaitUntil(() => uploads.GetAll().SingleOrDefault(r => r.Path == photo)?.Status == TransferStatus.Completed);
            // The server must hold the card photo's own bytes.
            Assert.Equal("on the card", await Download(uploads.GetAll().Single(r => r.Path == photo).NodeId));
            // Once: no backup of the card is kept.
            Assert.Empty(app.Resolve<ISchedulesManager>().ListSchedules());
        }

        [Fact]
        public async Task ADiskMountedUnderMediaWhileTheAppRunsIsOfferedByItsName()
        {
            // A real volume: a labelled ext4 image mounted where Linux mounts media. Only a machine
            // that lets this test mount (root, loop devices) can show it; elsewhere there is nothing to see.
            var name = "CARD" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var image = Path.Combine(Path.GetTempPath(), name + ".img");
            var mount = Path.Combine("/media", name);
            // Run starts a tool with its output redirected and reports success only for exit code
            // 0. A Win32Exception, raised when the tool can't be started at all, is turned into
            // false.
            static bool Run(string tool, params string[] args)
            {
                try
                {
                    using var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tool, args) { RedirectStandardError = true, RedirectStandardOutput = true });
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    return false;
                }
            }

            using var app = new DataContainer(_server);
            app.Resolve<Amazon.CloudDrive.ICustomerSettings>().EnableAutoConnect = true;
            var wsm = app.Resolve<IWorkersStateMachine>();
            Assert.True(await wsm.AddAndStart<Amazon.CloudDrive.Services.Events.EventHandlerWorker>());
            Assert.True(await wsm.AddAndStart<BackupScannerWorker>());
            try
            {
                // 4 << 20 is 4,194,304 bytes, so the image is a 4 MiB zeroed file that mkfs
                // formats.
                File.WriteAllBytes(image, new byte[4 << 20]);
                Directory.CreateDirectory(mount);
                // -L sets the filesystem label to name, which is what the offer must show. If mkfs
                // or the loop mount fails, the test returns and passes with nothing checked, and
                // the finally block still cleans up. Because of the short-circuit, mount is not
                // tried after a failed mkfs.
                if (!Run("mkfs.ext4", "-q", "-L", name, image) || !Run("mount", "-o", "loop", image, mount))
                {
                    return;
                }

                // Offer looks only at visible windows, and only at controllers with a text field
                // containing this volume's label, so an offer for any other volume doesn't count.
                AutoConnectViewController Offer() => NSApplication.SharedApplication.Windows.Where(w => w.IsVisible).Select(w => w.ContentViewController).OfType<AutoConnectViewController>()
                    .LastOrDefault(c => Descendants(c.View).OfType<NSTextField>().Any(f => f.StringValue.Contains(name)));
                await DataContainer.WaitUntil(() => Offer() != null);
                // The "don't ask again" answer is the one that must close the offer.
                Descendants(Offer().View).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_autoconnectwindow_dontaskagain).PerformClick(null);
                // After the click, no visible offer naming this volume may remain.
                await DataContainer.WaitUntil(() => Offer() == null);
            }
            finally
            {
                // The result of umount is ignored; it returns false when nothing was mounted. An
                // IOException from deleting the mount folder is swallowed so that the image file
                // is still deleted.
                Run("umount", mount);
                try { Directory.Delete(mount); } catch (IOException) { }
                File.Delete(image);
            }
        }

        [Fact]
        public async Task ACardTakenOutLeavesItsBackupsUnpausedSoTheyResumeWhenItComesBack()
        {
            using var app = new DataContainer(_server);
            var card = Directory.CreateDirectory(Path.Combine(app.Folder, "Volumes", "CARD")).FullName;
            var folder = Directory.CreateDirectory(Path.Combine(card, "DCIM")).FullName;
            File.WriteAllText(Path.Combine(folder, "DSC_0002.jpg"), "waiting to go up");
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            var schedules = app.Resolve<ISchedulesManager>();
            var uploads = app.Resolve<IManualUploadDatabase>();
            // The destination name carries a fresh Guid, as in the other schedule tests, so runs
            // don't share a cloud folder.
            var destination = await app.Resolve<IBackupPathMapper>().GetOrCreateBackupDestination(new[] { "DCIM " + Guid.NewGuid().ToString("N") }, throwOnFailure: true);
            Assert.True(schedules.SaveScheduleRecord(new ScheduleRecord { LocalPath = folder, DestinationNodeId = destination.NodeId, ContentFilter = ContentFilter.Everything }));
            var schedule = Assert.Single(schedules.ListSchedules());
            // The scanner starts after the schedule is saved, and there is no uploader, so the
            // queued record stays waiting.
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupScannerWorker>());
            app.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(schedule, BackupScanType.QuickScan) { DeferUploads = false });
            // The wait ends once the single photo's file record is queued for the schedule.
            await DataContainer.WaitUntil(() => uploads.CountAll(schedule.ScheduleId, Amazon.CloudDrive.Services.TargetType.File) == 1);

            // The folder is on the card (diskutil's stand-in reports the machine's drive only).
            var onCard = (IMutableScheduleRecord)schedules.GetScheduleRecordById(schedule.ScheduleId);
            // The drive identifier is set only after the first scan, so that scan ran as if the
            // folder were on the machine's drive.
            onCard.DriveIdentifier = "UUID-OF-A-CARD";
            Assert.True(schedules.SaveScheduleRecord(onCard));

            // The card taken out, as the scanner's hardware watcher reports a volume gone.
            Reported(app, "_removal").OnNext(new ObservableHardwareChangeWatcherArgs { Path = card });

            // Its uploads wait for the card; the backup keeps the user's own pause state (not paused),
            // which the card's return reads to scan and resume it.
            await DataContainer.WaitUntil(() => uploads.GetAll(scheduleId: schedule.ScheduleId, filterScheduleId: true, suspendedReason: UploadSuspendedReason.SchedulePaused).Count > 0);
            var after = schedules.GetScheduleRecordById(schedule.ScheduleId);
            // Comparing tuples checks both values in one assert: the missing-drive error is set,
            // and IsPaused is still false.
            Assert.Equal((ScheduleError.ExternalDriveMissing, false), (after.ErrorCode, after.IsPaused));
        }

        [Fact]
        public async Task ANameTakenInTheCloudIsIgnoredOnceAndReplacedWhenItDiffersOnlyInCase()
        {
            using var app = new DataContainer(_server);
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Scans")).FullName;
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            // A top-level destination with a unique name is created first, then a child folder
            // named Scans under it, the same name as the local folder.
            var destination = await app.Resolve<IBackupPathMapper>().GetOrCreateBackupDestination(new[] { "Backup " + Guid.NewGuid().ToString("N") }, throwOnFailure: true);
            var scans = await app.Resolve<IBackupPathMapper>().GetOrCreateBackupDestination(new[] { "Scans" }, destination.NodeId);
            // The backup's cloud folder holds a.jpg and b.jpg already, other photos than the local ones.
            var cloud = app.Resolve<ICloudDriveService>();
            foreach (var name in new[] { "a.jpg", "b.jpg" })
            {
                // Each cloud file's content differs from the local files that are written later.
                var bytes = System.Text.Encoding.UTF8.GetBytes("cloud " + name);
                var request = new UploadRequest { Name = name, FileSize = bytes.Length, Kind = "FILE", ParentNodeId = scans.NodeId, Method = HttpMethod.Post };
                // The upload sends the lower-case hex MD5 of the bytes. The returned node is then
                // saved into the cloud database, so the scanner finds the names already taken.
                var response = await cloud.UploadFile<UploadResponseNode>(request, new MemoryStream(bytes), Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes)));
                Assert.True(app.Resolve<ICloudDriveDatabase>().SaveNode(response.Data));
            }
            // At first only a.jpg exists locally, so the first scan can raise just one conflict.
            File.WriteAllText(Path.Combine(folder, "a.jpg"), "local a");
            var schedules = app.Resolve<ISchedulesManager>();
            var uploads = app.Resolve<IManualUploadDatabase>();
            // The schedule's destination is the top-level folder, not the Scans child created
            // under it.
            Assert.True(schedules.SaveScheduleRecord(new ScheduleRecord { LocalPath = folder, DestinationNodeId = destination.NodeId, ContentFilter = ContentFilter.Everything }));
            var schedule = Assert.Single(schedules.ListSchedules());
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupScannerWorker>());
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupUploaderWorker>());
            // The lookup is limited to this schedule's records, unlike the unfiltered GetAll used
            // by the other tests.
            UploadRecord Record(string name) => uploads.GetAll(scheduleId: schedule.ScheduleId, filterScheduleId: true).SingleOrDefault(r => r.Path == Path.Combine(folder, name));
            // As "Scan now" asks for it.
            void ScanNow() => app.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(schedules.GetScheduleRecordById(schedule.ScheduleId), BackupScanType.QuickScan) { DeferUploads = false, ForceScan = true });
            // The conflict prompt's button for the conflicts of the schedule, as the drive window shows it.
            void Answer(string button) => new FileNameConflictViewController(app.Resolve<Func<IScheduleRecord, int, FileNameConflictViewModel>>()(schedule, 1))
                .View.Subviews.SelectMany(Descendants).OfType<NSButton>().Single(b => b.Identifier == button).PerformClick(null);

            // The first scan clashes on a.jpg alone. After Ignore, that record keeps the Skipped
            // status checked at the end.
            ScanNow();
            await DataContainer.WaitUntil(() => uploads.CountFileNameConflicts(schedule.ScheduleId) == 1);
            Answer("FileNameConflictView_Ignore_Button");
            // B.jpg differs from the cloud's b.jpg only in case: the same name to the store.
            File.WriteAllText(Path.Combine(folder, "B.jpg"), "local b");
            // The second forced scan finds B.jpg. Its conflict counts as the only open one,
            // because a.jpg's conflict was answered.
            ScanNow();
            await DataContainer.WaitUntil(() => uploads.CountFileNameConflicts(schedule.ScheduleId) == 1);
            // While its conflict waits for an answer, the B.jpg record stays Errored.
            Assert.Equal(TransferStatus.Errored, Record("B.jpg").Status);
            // Replace is chosen by the button's Identifier, not by its title.
            Answer("FileNameConflictView_Replace_Button");

            // Replace must end with B.jpg sent. The cloud then holds the local content under the
            // node the record names.
            await DataContainer.WaitUntil(() => Record("B.jpg").Status == TransferStatus.Completed);
            // Ignore left a.jpg skipped, not retried by the later scan.
            Assert.Equal(TransferStatus.Skipped, Record("a.jpg").Status);
            Assert.Equal(0, uploads.CountFileNameConflicts(schedule.ScheduleId));
            Assert.Equal("local b", await Download(Record("B.jpg").NodeId));
        }

        [Fact]
        public async Task AReupdateListedPhotoSendsItsEditedContentToItsOwnNode()
        {
            using var app = new DataContainer(_server);
            // Record is the delegate returned by BackedUpPhotoAsync. Each call reads the photo's
            // upload record again.
            var Record = await BackedUpPhotoAsync(app, "Edits", "edited.jpg", "as taken");
            // sent keeps the record as it was at completion. Its StatusChanged and NodeId are the
            // baseline the checks below compare against.
            var sent = Record();
            // No scan finds the edit first.
            await app.Resolve<IWorkersStateMachine>().Stop<BackupScannerWorker>();

            // Edited locally, then named by the cloud's reupdate list, read at the task's first tick.
            File.WriteAllText(sent.Path, "as edited");
            // The server reads this JSON file as its reupdate list. It names the photo's node as a
            // FILE, with a count of 1.
            File.WriteAllText(Path.Combine(_server.DataDir, "cloud", "reupdateList.json"), "{\"data\":[{\"id\":\"" + sent.NodeId + "\",\"type\":\"FILE\"}],\"count\":1}");
            // The finally block deletes the list so that later tests on the shared server never
            // see this node flagged.
            try
            {
                // The task is run directly, and the wait below ends once the record has changed
                // after the baseline and reached a finalized status.
                await app.Resolve<ReupdateBackupsTask>().Run(StartupContext.Parse(new string[0]));
                await DataContainer.WaitUntil(() => Record().StatusChanged > sent.StatusChanged && Record().Status.IsFinalizedState());
            }
            finally
            {
                File.Delete(Path.Combine(_server.DataDir, "cloud", "reupdateList.json"));
            }

            // The node id is unchanged, so the edited content went to the same node rather than to
            // a new one.
            Assert.Equal((TransferStatus.Completed, sent.NodeId), (Record().Status, Record().NodeId));
            Assert.Equal("as edited", await Download(sent.NodeId));
        }

        [Fact]
        public async Task APhotoWhoseNodeTheCloudFlagsForReuploadIsSentAgainToThatNode()
        {
            using var app = new DataContainer(_server);
            var Record = await BackedUpPhotoAsync(app, "Lost", "lost.jpg", "lost by the cloud");
            var sent = Record();
            // The reupload handler's startup task runs before the changes worker starts.
            await app.Resolve<ReuploadNodeHandlerStartupTask>().Run(StartupContext.Parse(new string[0]));
            // The resolved worker is kept so that GetLatestChanges can be called directly, pulling
            // changes right away.
            var changes = app.Resolve<Amazon.CloudDrive.Services.CloudDrive.Workers.CloudDriveGetChangesWorker>();
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<Amazon.CloudDrive.Services.CloudDrive.Workers.CloudDriveGetChangesWorker>());
            // This first pull runs before the node is damaged or flagged.
            Assert.True(await changes.GetLatestChanges());

            // The cloud's copy goes bad, then the cloud flags the node for the app, as its API sets a node's properties.
            await Send(HttpMethod.Put, "content.drive.example/cdproxy/nodes/" + sent.NodeId + "/content", "damaged");
            await Send(HttpMethod.Patch, "drive.example/drive/v1/nodes/" + sent.NodeId, "{\"properties\":{\"CloudDriveDesktop\":{\"reupload\":\"true\"}}}");
            // The second pull carries the flagged node to the app.
            Assert.True(await changes.GetLatestChanges());

            // The wait requires a Reupload-type record, updated after the baseline and finalized,
            // so the first upload's record can't satisfy it.
            await DataContainer.WaitUntil(() => Record().UploadType == UploadType.Reupload && Record().StatusChanged > sent.StatusChanged && Record().Status.IsFinalizedState());
            Assert.Equal((TransferStatus.Completed, sent.NodeId), (Record().Status, Record().NodeId));
            // The original local bytes are back on the same node.
            Assert.Equal("lost by the cloud", await Download(sent.NodeId));
        }

        [Fact]
        public async Task ASkippedCaseOnlyClashStaysSkippedOverLaterScans()
        {
            using var app = new DataContainer(_server);
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, "Case")).FullName;
            File.WriteAllText(Path.Combine(folder, "c.jpg"), "small c");
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            var uploads = app.Resolve<IManualUploadDatabase>();
            // As in the first upload test, the schedule is created and scanned before the workers
            // start.
            await app.Resolve<IBackupScannerService>().CreateAndScanBackup(folder);
            var schedule = Assert.Single(app.Resolve<ISchedulesManager>().ListSchedules());
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupScannerWorker>());
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupUploaderWorker>());
            UploadRecord Record(string name) => uploads.GetAll().SingleOrDefault(r => r.Path == Path.Combine(folder, name));
            // c.jpg must be uploaded before C.jpg appears, so the clash is with a node already in
            // the cloud.
            await DataContainer.WaitUntil(() => Record("c.jpg")?.Status == TransferStatus.Completed);
            // C.jpg: the same name to the store, skipped at the conflict prompt.
            File.WriteAllText(Path.Combine(folder, "C.jpg"), "capital C");
            // ForceScan and DeferUploads false are set on each request, and each reuses the
            // schedule record read at the start.
            void ScanNow() => app.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(schedule, BackupScanType.QuickScan) { DeferUploads = false, ForceScan = true });
            ScanNow();
            await DataContainer.WaitUntil(() => uploads.CountFileNameConflicts(schedule.ScheduleId) == 1);
            // Ignore is chosen by the button's Identifier, as in the conflict test above.
            new FileNameConflictViewController(app.Resolve<Func<IScheduleRecord, int, FileNameConflictViewModel>>()(schedule, 1))
                .View.Subviews.SelectMany(Descendants).OfType<NSButton>().Single(b => b.Identifier == "FileNameConflictView_Ignore_Button").PerformClick(null);
            // This is read right after the click with no wait, so the answer must write Skipped
            // before PerformClick returns.
            Assert.Equal(TransferStatus.Skipped, Record("C.jpg").Status);

            // Later scans: their "modified in cloud" step leaves it skipped.
            for (var i = 0; i < 2; i++)
            {
                // Two forced scans run, each given 1.5 seconds. There is no state to wait for,
                // because the expected outcome is that nothing changes.
                ScanNow();
                await Task.Delay(1500);
            }

            // After the later scans, C.jpg is still skipped and no conflict has been raised again.
            Assert.Equal((TransferStatus.Skipped, 0), (Record("C.jpg").Status, uploads.CountFileNameConflicts(schedule.ScheduleId)));
            // The cloud still holds the lower-case file's content.
            Assert.Equal("small c", await Download(Record("c.jpg").NodeId));
        }

        [Fact]
        public void AnUploadKeptFromVersion16IsGivenItsContentTypeByTheMigration()
        {
            using var app = new DataContainer();
            // The cast to the concrete type is needed for Write, Read and DatabasePath.
            var uploads = (ManualUploadDatabase)app.Resolve<IManualUploadDatabase>();
            // The database taken back to version 16, holding one photo to upload.
            uploads.Write(conn =>
            {
                // The inserted row has an upper-case .JPG extension, and the migration must still
                // give it the Image content type.
                conn.Insert(new UploadRecord { Path = Path.Combine(app.Folder, "a.JPG"), TargetType = Amazon.CloudDrive.Services.TargetType.File });
                foreach (var column in new[] { "content_type", "upload_id", "is_expanded", "is_visible", "manual_retries" })
                    conn.Execute($"alter table uploads drop column {column}");
                conn.Execute("drop table upload_parts");
                // Write returns the value of the last Execute. The row's other columns stay as
                // inserted.
                return conn.Execute("update settings set value = '16' where name = 'DatabaseVersion'");
            });

            // Registering a new ManualUploadDatabase on the same path in a child scope yields a
            // fresh instance that opens the downgraded file. Disposing the scope ends it after the
            // test.
            using var scope = app.Container.BeginLifetimeScope(b => b.RegisterType<ManualUploadDatabase>().WithParameter("databasePath", uploads.DatabasePath).AsSelf());
            // The single row is read back through the migrated schema.
            var migrated = scope.Resolve<ManualUploadDatabase>().Read(conn => conn.Table<UploadRecord>().Single());

            Assert.Equal(Amazon.CloudDrive.Database.ContentType.Image, migrated.ContentType);
        }

        [Fact]
        public void DeletingTheBackupRecordsOfANestedFolderKeepsATopLevelFileOfItsName()
        {
            using var app = new DataContainer();
            var backups = app.Resolve<IAutoSaveDatabase>();
            var pictures = Path.Combine(app.Folder, "Pictures");
            // One record is a top-level file named deep.jpg. The other lies inside a sub/deep
            // folder.
            foreach (var relative in new[] { "deep.jpg", Path.Combine("sub", "deep", "x.jpg") })
            {
                var upload = new UploadRecord { Path = Path.Combine(pictures, relative), ScheduleId = "S1", TargetType = Amazon.CloudDrive.Services.TargetType.File };
                Assert.True(backups.SaveAutoSaveRecord(upload, new AutoSaveRecord(upload, pictures, new Amazon.CloudDrive.Services.FileSystem.Model.SystemFileIdentifier("", relative))));
            }

            // Deleting by the nested folder's path removes exactly one record. A top-level file
            // whose name begins with deep is not matched.
            Assert.Equal(1, backups.DeleteAutoSaveRecordsByLocalPath(Path.Combine(pictures, "sub", "deep"), pictures, "S1"));
            Assert.Equal("deep.jpg", Assert.Single(backups.GetRecordsForScheduleId("S1")).RelativePath);
        }

        [Fact]
        public void TheCloudChangesOfAScheduleLeaveOutAnotherSchedulesRenamedPhoto()
        {
            using var app = new DataContainer();
            // The record belongs to schedule S2, not to the S1 that is queried below.
            var upload = new UploadRecord { Path = Path.Combine(app.Folder, "Other", "a.jpg"), ScheduleId = "S2", TargetType = Amazon.CloudDrive.Services.TargetType.File };
            var identifier = new Amazon.CloudDrive.Services.FileSystem.Model.SystemFileIdentifier("", "a");
            app.Resolve<IAutoSaveDatabase>().SaveAutoSaveRecord(upload, new AutoSaveRecord(upload, Path.Combine(app.Folder, "Other"), identifier) { NodeId = "n1", Version = 1 });
            // The node is saved at version 2 with a new name. That is a cloud rename of S2's
            // record, which stored version 1.
            app.Resolve<ICloudDriveDatabase>().SaveNode(new Node { NodeId = "n1", Name = "renamed.jpg", Kind = "FILE", Status = "AVAILABLE", Version = 2 });

            // Cloud changes for S1 must not pick up S2's renamed node.
            Assert.Empty(app.Resolve<IAutoSaveCloudChanges>().GetCloudChanges("S1"));
        }

        [Fact]
        public void TheCloudChangesOfARenamedFolderLeaveOutASiblingItsNameBegins()
        {
            using var app = new DataContainer();
            var pictures = Path.Combine(app.Folder, "Pictures");
            // Two sibling folders are saved, one named album and one whose name begins with album.
            foreach (var name in new[] { "album", "album2" })
            {
                var upload = new UploadRecord { Path = Path.Combine(pictures, name), ScheduleId = "S1", TargetType = Amazon.CloudDrive.Services.TargetType.Folder };
                var identifier = new Amazon.CloudDrive.Services.FileSystem.Model.SystemFileIdentifier("", name);
                app.Resolve<IAutoSaveDatabase>().SaveAutoSaveRecord(upload, new AutoSaveRecord(upload, pictures, identifier) { NodeId = name, Version = 1 });
            }
            // Only the album node is renamed, at a newer version than its record.
            app.Resolve<ICloudDriveDatabase>().SaveNode(new Node { NodeId = "album", Name = "holiday", Kind = "FOLDER", Status = "AVAILABLE", Version = 2 });

            // The single change reported is album. album2 is not matched, even though its path
            // begins with album's.
            Assert.Equal("album", Assert.Single(app.Resolve<IAutoSaveCloudChanges>().GetCloudChanges("S1")).RelativePath);
        }

        /// <summary>A photo of a folder the app backs up, once sent: its upload record, read again at each call.</summary>
        private static async Task<Func<UploadRecord>> BackedUpPhotoAsync(DataContainer app, string folderName, string name, string content)
        {
            var folder = Directory.CreateDirectory(Path.Combine(app.Folder, folderName)).FullName;
            var photo = Path.Combine(folder, name);
            File.WriteAllText(photo, content);
            // Availability is checked before scanning, as the tests that call this helper would
            // otherwise wait on a server that can't be reached.
            Assert.True(await app.Resolve<Amazon.CloudDrive.IServiceDetector>().CheckAvailability());
            var uploads = app.Resolve<IManualUploadDatabase>();
            // The schedule is created and scanned before the scanner and uploader start.
            await app.Resolve<IBackupScannerService>().CreateAndScanBackup(folder);
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupScannerWorker>());
            Assert.True(await app.Resolve<IWorkersStateMachine>().AddAndStart<BackupUploaderWorker>());
            UploadRecord Record() => uploads.GetAll().SingleOrDefault(r => r.Path == photo);
            // The helper returns only once the first upload completed.
            await DataContainer.WaitUntil(() => Record()?.Status == TransferStatus.Completed);
            // The local function is returned as a delegate, so every caller's call reads the
            // record again.
            return Record;
        }

        /// <summary>What the scanner's hardware watcher reports as volumes come ("_arrival") and go ("_removal").</summary>
        private static System.Reactive.Subjects.Subject<ObservableHardwareChangeWatcherArgs> Reported(DataContainer app, string subject)
        {
            // Reflection reads private instance fields. It throws if either field name is missing,
            // because GetField then returns null.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The worker comes from the container, and its private hardware watcher is fetched.
            var watcher = typeof(BackupScannerWorker).GetField("_hardwareChangeWatcher", flags).GetValue(app.Resolve<BackupScannerWorker>());
            // The named subject inside the watcher is returned, so OnNext on it acts as a hardware
            // report.
            return (System.Reactive.Subjects.Subject<ObservableHardwareChangeWatcherArgs>)typeof(ObservableHardwareChangeWatcher).GetField(subject, flags).GetValue(watcher);
        }

        /// <summary>
        /// Preorder traversal: the view itself first, then each subview's descendants in turn.
        /// </summary>
        private static IEnumerable<NSView> Descendants(NSView view) => view.Subviews.SelectMany(Descendants).Prepend(view);

        private async Task Send(HttpMethod method, string path, string body)
        {
            using var client = new HttpClient();
            // The request body is plain string content, and the fixture's token goes in the
            // access-token header.
            var request = new HttpRequestMessage(method, _server.BaseUrl + "/" + path) { Content = new StringContent(body) };
            request.Headers.Add("x-amz-access-token", await _server.GetTokenAsync());
            (await client.SendAsync(request)).EnsureSuccessStatusCode();
        }

        private async Task<string> Download(string nodeId)
        {
            using var client = new HttpClient();
            // Content is fetched by node id, with the fixture's token.
            var request = new HttpRequestMessage(HttpMethod.Get, _server.BaseUrl + "/content.drive.example/v2/download/signed/" + nodeId);
            request.Headers.Add("x-amz-access-token", await _server.GetTokenAsync());
            using var response = await client.SendAsync(request, CancellationToken.None);
            // The status code is not checked. An error body is returned as text and then fails the
            // content assert.
            return await response.Content.ReadAsStringAsync();
        }
    }
}
