/*
 * UI tests that drive the app's drive window inside the shared app container and check that its
 * controls reach the stores, the cloud and the file system. Most tests follow the same sequence.
 * They seed state first: schedule records, upload or download records, cloud nodes, or experiment
 * settings. They then publish a ShowDriveWindowIntent and operate controls on the main thread
 * through OnMain or Later, answering any alert or panel through User. Finally they poll with
 * WaitUntil until the database, cloud or disk reflects the action. Services come from the
 * container through Resolve. Schedules go into _schedules so Dispose can delete them, and settings
 * a test changes are restored in its finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DragDrop;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.SyncToBackupMigrationBanner;
using AmazonCloudDrive.Tests.Cloud;
using AmazonCloudDrive.Tests.UI;
using AppKit;
using Foundation;
using Xunit;
using static AmazonCloudDrive.Tests.UI.AppUi;

namespace AmazonCloudDrive.Tests.UIDrive
{
    /// <summary>
    /// The drive window of the app's own container, opened by ShowDriveWindowIntent and worked
    /// through its controls on the main thread.
    /// </summary>
    [Collection(AppContainer.Collection)]
    public class DriveWindowJobsTests : IDisposable
    {
        /// <summary>
        /// Every schedule a test creates, whether through AddSchedule or through the add-backup
        /// sheet, so Dispose can delete it and later tests in the shared container do not scan or
        /// list it.
        /// </summary>
        private readonly List<IScheduleRecord> _schedules = new List<IScheduleRecord>();

        /// <summary>
        /// Runs before each test. It blocks on the async start so the container and the uploader
        /// worker are up before the test body touches any service.
        /// </summary>
        public DriveWindowJobsTests(LocalServerFixture server)
        {
            StartAsync(server).GetAwaiter().GetResult();
            // A backup's pause and resume wait for its uploader's turn.
            StartWorkerAsync<BackupUploaderWorker>().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Closes the window first and waits until the service reports it closed, so the next
        /// test's Open gets a fresh window. Only then are this test's schedules deleted from the
        /// store.
        /// </summary>
        public void Dispose()
        {
            OnMain(() => Resolve<IDriveWindowService>().Close());
            WaitUntil(() => !Resolve<IDriveWindowService>().IsOpen);
            _schedules.ForEach(s => Resolve<ISchedulesManager>().DeleteScheduleRecord(s));
        }

        /// <summary>
        /// Publishing the intent is what opens the window on the requested tab. DriveWindow() then
        /// supplies the window's main view for the test to search.
        /// </summary>
        private static DriveMainView Open(Screen screen)
        {
            Resolve<IEventService>().Publish(new ShowDriveWindowIntent(screen, DriveWindowLaunchSource.FromNavMenu));
            return DriveWindow();
        }

        /// <summary>
        /// Returns the first descendant of the given type, or null if none is there yet. With no
        /// identifier, any view of that type matches.
        /// </summary>
        private static T Find<T>(NSView view, string identifier = null) where T : NSView =>
            Descendants(view).OfType<T>().FirstOrDefault(v => identifier == null || v.Identifier == identifier);

        /// <summary>
        /// Waits for the button to appear before clicking, because tabs and rows build their views
        /// asynchronously. The lookup is repeated inside OnMain rather than reusing a stale
        /// reference.
        /// </summary>
        private static void Click(NSView view, string identifier)
        {
            WaitUntil(() => Find<NSButton>(view, identifier) != null);
            OnMain(() => Find<NSButton>(view, identifier).PerformClick(null));
        }

        /// <summary>The remote settings the app keeps in its file, with the experiment on (T1) for every device, or without it.</summary>
        private static void Experiment(string name, bool on)
        {
            // The settings file lives in the app's local storage folder. Any existing keys are
            // kept and only the named experiment is added or removed. When the file is absent, a
            // new object is written.
            var file = Path.Combine(Resolve<IAppInfo>().LocalStoragePath, "app-settings.json");
            var json = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
            // Turning the experiment on writes an object with only the T1 treatment set to 1.
            // Turning it off removes the key entirely rather than zeroing it.
            if (on) json[name] = JsonNode.Parse("{\"treatmentControl\": 0, \"treatmentT1\": 1, \"treatmentT2\": 0}"); else json.Remove(name);
            File.WriteAllText(file, json.ToJsonString());
        }

        /// <summary>A folder of the home with a photo in it.</summary>
        private static string NewFolder()
        {
            // The folder name uses the first 8 hex digits of a new GUID, for example "f-1a2b3c4d",
            // so tests never share a folder under HOME.
            var folder = Directory.CreateDirectory(Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "f-" + Guid.NewGuid().ToString("N")[..8])).FullName;
            // The photo is these seven bytes, which is why the upload records these tests create
            // for it carry Size = 7.
            File.WriteAllBytes(Path.Combine(folder, "photo.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
            return folder;
        }

        /// <summary>
        /// A scheduled backup of a new folder, saved as the app saves one. A paused one uploads at
        /// once: the drive window's load sets every backup of its legacy layout so, resuming a paused one set otherwise.
        /// </summary>
        private IScheduleRecord AddSchedule(bool paused = false)
        {
            // A paused backup gets the immediate interval expression. A running one gets a
            // recurring expression instead, so it is not treated as an upload-at-once backup.
            var interval = paused ? IntervalOptionEnumExtensions.ImmediateIntervalExpression.ToString() : "* 0/5 * * * * *";
            var record = new ScheduleRecord { LocalPath = NewFolder(), Interval = interval, IsPaused = paused };
            // Saving must succeed, otherwise later lookups by path or ID would return nothing and
            // the test would fail far from its cause.
            Assert.True(Resolve<ISchedulesManager>().SaveScheduleRecord(record));
            _schedules.Add(record);
            // Refreshes the shared transfer state so the window lists the new backup without
            // waiting for some other trigger.
            Resolve<IGlobalBackupTransferState>().Refresh();
            // Returns the record as stored and looked up by its path. Callers rely on its
            // ScheduleId for every later lookup.
            return Resolve<ISchedulesManager>().GetScheduleRecordByPath(record.LocalPath);
        }

        /// <summary>
        /// Opening on the Backup tab and then clicking the nav menu's download item must switch the
        /// selected tab to Restore.
        /// </summary>
        [Fact]
        public void OpensOnTheAskedTabAndTheNavMenuSwitchesTabs()
        {
            var view = Open(Screen.Backup);
            // MainView is the tab view whose selected item changes with the nav menu.
            var tabs = Find<NSTabView>(view, "MainView");
            WaitUntil(() => Descendants(tabs.Selected.View).OfType<BackupScreenView>().Any());

            Click(view, "DownloadItem");

            // The Restore tab is recognized by its view's identifier, the name of its controller
            // type.
            WaitUntil(() => tabs.Selected.View.Identifier == nameof(RestoreTabItemViewController));
        }

        [Fact]
        public void AScheduledBackupsMenuResumesAndPausesItRetriesItsFailuresShowsItsDetailsEditsAndRemovesIt()
        {
            // Starts paused so the menu first offers resume. That lets the test go through both
            // resume and pause.
            var schedule = AddSchedule(paused: true);
            // The scanner runs the scan that resume asks for: a forced scan, which also resumes the
            // schedule and retries its failures.
            StartWorkerAsync<BackupScannerWorker>().GetAwaiter().GetResult();
            // The watcher is disposed when the test ends. Its out value is a condition that
            // becomes true once a forced scan of this schedule is seen.
            using var _ = WatchForcedScan(schedule.ScheduleId, out var scanned);
            var view = Open(Screen.Backup);
            var table = Find<NSTableView>(view, "BackupView_ScheduledBackupsList_Table");
            // Rows are built on demand: GetView with makeIfNecessary true creates a row's view if
            // needed. A row is identified by its text containing the backup folder's name.
            ScheduledBackupItemView Row() => Enumerable.Range(0, (int)table.RowCount).Select(i => table.GetView(0, i, true)).OfType<ScheduledBackupItemView>()
                .FirstOrDefault(r => Descendants(r).OfType<NSTextField>().Any(f => f.StringValue.Contains(Path.GetFileName(schedule.LocalPath))));
            WaitUntil(() => Row() != null);
            // Menu items are matched by title or identifier, because some items are looked up by a
            // localized string and others by an identifier.
            NSMenuItem Item(string title) => Row().Menu.Items.Single(i => i.Title == title || i.Identifier == title);

            // A menu item is chosen once it is enabled (pause and resume are disabled while the uploader changes state).
            void Choose(string title) => WaitUntil(() => OnMain(() => { var enabled = Item(title).Enabled; Item(title).PerformAction(); return enabled; }));
            // Reads the pause flag from the store, not from the UI, so the check covers what was
            // actually saved.
            bool Paused() => Resolve<ISchedulesManager>().GetScheduleRecordById(schedule.ScheduleId).IsPaused;

            // A paused backup offers resume, a running one pause.
            WaitUntil(() => Item(Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule).Hidden && !Item(Strings.clouddrive_desktop_statuswindow_scheduletab_resumeschedule).Hidden);
            // Resume must both unpause the record and show pause again. The forced scan it
            // triggers is awaited separately afterwards.
            Choose(Strings.clouddrive_desktop_statuswindow_scheduletab_resumeschedule);
            WaitUntil(() => !Paused() && !Item(Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule).Hidden);
            WaitUntil(scanned);
            Choose(Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule);
            WaitUntil(() => Paused());

            // A failed upload under this schedule, for the photo NewFolder wrote. The refresh lets
            // the row count the failure so its retry item has something to act on.
            var failed = new UploadRecord { Path = Path.Combine(schedule.LocalPath, "photo.jpg"), Size = 7, Status = TransferStatus.Errored, TargetType = TargetType.File, ScheduleId = schedule.ScheduleId };
            Resolve<IManualUploadDatabase>().SaveUploadRecord(failed);
            Resolve<IGlobalBackupTransferState>().Refresh();

            Choose(Strings.clouddrive_desktop_login_ui_retry_button);
            // Retry succeeds once the record leaves Errored. Any later status passes, because the
            // test checks the requeue, not the upload.
            WaitUntil(() => Resolve<IManualUploadDatabase>().GetAll().Single(r => r.Path == failed.Path && r.ScheduleId == schedule.ScheduleId).Status != TransferStatus.Errored, 30);

            OnMain(() => Item(Strings.clouddrive_desktop_statuswindow_scheduletab_viewdetails_button).PerformAction());
            WaitUntil(() => Descendants(view).OfType<ScheduledBackupDetailsView>().Any());
            // Edit opens the settings sheet attached to the drive window. Its path field must show
            // this schedule's folder, and cancel must close the sheet without changing anything.
            OnMain(() => Item("BackupView_EditUploadSettings_MenuItem").PerformAction());
            var window = view.Window;
            WaitUntil(() => window.AttachedSheet != null);
            Assert.Equal(schedule.LocalPath, Find<NSTextField>(window.AttachedSheet.ContentView, "BackupView_SettingsBackupPath_Text").StringValue);
            OnMain(() => Find<NSButton>(window.AttachedSheet.ContentView, "BackupView_SettingsCancel_Button").PerformClick(null));
            WaitUntil(() => window.AttachedSheet == null);

            // Stop backing up asks first: no keeps the backup, yes removes it.
            Later(() => Item("BackupView_StopBackup_Button").PerformAction());
            // Stop backup raises a confirmation. The action is started through Later, and
            // User.Answer then waits for the alert and clicks the button titled no.
            User.Answer(Strings.clouddrive_desktop_no);
            // There is no state change to wait for when the answer is no, so a short pause comes
            // before checking that the record still exists.
            Thread.Sleep(200);
            Assert.NotNull(Resolve<ISchedulesManager>().GetScheduleRecordById(schedule.ScheduleId));
            Later(() => Item("BackupView_StopBackup_Button").PerformAction());
            // Yes removes the schedule. Removal goes through the app's own flow, so the test polls
            // with a longer limit.
            User.Answer(Strings.clouddrive_desktop_yes);
            WaitUntil(() => Resolve<ISchedulesManager>().GetScheduleRecordById(schedule.ScheduleId) == null, 30);
        }

        /// <summary>
        /// Adding a backup from the Backup tab asks for a folder in a panel, then shows a settings
        /// sheet whose save creates the schedule and uploads its photo.
        /// </summary>
        [Fact]
        public void BackupTabAddAsksForTheFolderAndItsSettingsSheetSavesTheBackup()
        {
            var folder = NewFolder();
            // The saved backup's scan is the scanner's, as the start runs it.
            StartWorkerAsync<BackupScannerWorker>().GetAwaiter().GetResult();
            var view = Open(Screen.Backup);
            WaitUntil(() => Find<NSButton>(view, "BackupView_AddBackup_Button") != null);

            var window = view.Window;
            // Cancel in the folder panel opens nothing; then the folder typed into it and OK.
            Later(() => Find<NSButton>(view, "BackupView_AddBackup_Button").PerformClick(null));
            // In the folder panel, button code 0 is Cancel. The test then pauses briefly and
            // checks that no settings sheet was attached.
            User.Answer(0);
            Thread.Sleep(200);
            Assert.Null(window.AttachedSheet);
            Later(() => Find<NSButton>(view, "BackupView_AddBackup_Button").PerformClick(null));
            // Code 1 is the panel's OK. The folder path is typed into the panel's path field
            // before OK is pressed.
            User.Answer(1, folder);

            WaitUntil(() => window.AttachedSheet != null);
            var sheet = window.AttachedSheet.ContentView;
            Assert.Equal(folder, Find<NSTextField>(sheet, "BackupView_SettingsBackupPath_Text").StringValue);
            OnMain(() => Find<NSButton>(sheet, "BackupView_SettingsSave_Button").PerformClick(null));
            // The schedule appears only after save. It is added to _schedules straight away so
            // Dispose removes it even if a later assertion fails.
            WaitUntil(() => Resolve<ISchedulesManager>().GetScheduleRecordByPath(folder) != null, 20);
            _schedules.Add(Resolve<ISchedulesManager>().GetScheduleRecordByPath(folder));

            // The backup's photo goes up: its node is in the cloud.
            UploadRecord Photo() => Resolve<IManualUploadDatabase>().GetAll().SingleOrDefault(r => r.Path == Path.Combine(folder, "photo.jpg"));
            WaitUntil(() => Photo()?.Status == TransferStatus.Completed, 30);
            // Reading the node back from the network, and not from a local copy, shows the photo
            // really reached the cloud under its own name.
            Assert.Equal("photo.jpg", Resolve<INodeService>().GetNode(Photo().NodeId, NodeSource.Network).Result.Name);
            // The other tests' backups are not scanned.
            Assert.True(Resolve<IWorkersStateMachine>().Stop<BackupScannerWorker>().Result);
        }

        [Fact]
        public void RestoreDownloadsThePickedCloudFolderToTheFolderChosenInThePanel()
        {
            // A fresh local target under HOME and a fresh cloud folder name, each with an
            // 8-hex-digit suffix, so runs do not collide.
            var target = Directory.CreateDirectory(Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "restore-" + Guid.NewGuid().ToString("N")[..8])).FullName;
            var name = "restore-" + Guid.NewGuid().ToString("N")[..8];
            var root = Resolve<INodeService>().GetRootNode().Result.NodeId;
            var cloudFolder = Resolve<ICloudDriveStorageService>().CreateFolder(name, root).Result;
            // The cloud folder holds a file.
            var bytes = Guid.NewGuid().ToByteArray();
            var upload = new UploadRequest { Name = "notes.txt", FileSize = bytes.Length, Kind = "FILE", ParentNodeId = cloudFolder.NodeId, Method = System.Net.Http.HttpMethod.Post };
            // The upload passes the bytes' lowercase hex MD5, and the response must report success
            // before the UI is involved.
            Assert.True(Resolve<ICloudDriveService>().UploadFile<UploadResponseNode>(upload, new MemoryStream(bytes), Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes))).Result.IsSuccessStatusCode);
            // The manual downloader has to run for the restore to write anything to disk.
            StartWorkerAsync<ManualDownloaderWorker>().GetAwaiter().GetResult();
            var view = Open(Screen.Restore);

            Click(view, "DownloadView_EmptyStateFolders_Button");
            // The picker lists the cloud's root: the user clicks the folder, presses select, then picks where to save.
            NSTableView folders = null;
            // Returns the index of the row whose text is the cloud folder's name. The default of
            // -1 separates "not listed" from row 0.
            int Row() => Enumerable.Range(0, (int)folders.RowCount).FirstOrDefault(i => Descendants(folders.GetView(0, i, true)).OfType<NSTextField>().Any(f => f.StringValue == name), -1);
            var tab = Find<NSTabView>(view, "MainView").Selected.View;
            // The table is looked up inside the wait because it may appear empty first. The wait
            // ends only when it has rows and one of them is the new folder.
            WaitUntil(() => (folders = Descendants(tab).OfType<NSTableView>().FirstOrDefault(t => t.Identifier == "_foldersTableView" && t.RowCount > 0)) != null && Row() >= 0, 20);
            OnMain(() => folders.PerformClickOnRow(Row()));
            // The click counts only once the selected row is the new folder. An earlier selection,
            // such as the root, would pick the wrong folder.
            WaitUntil(() => folders.SelectedRow >= 0 && Descendants(folders.GetView(0, folders.SelectedRow, true)).OfType<NSTextField>().Any(f => f.StringValue == name));
            // The select button of that picker (the album picker may be in the tab too).
            NSView picker = folders;
            // Climbs from the folders table to the first ancestor containing a select button. This
            // keeps the button from another picker in the same tab out of the search.
            while (Find<NSButton>(picker, "CloudDrivePicker_Select_Button") == null)
            {
                picker = picker.Superview;
            }

            // Pressed on the main thread once it is enabled (the clicked folder's branch loads on a pool thread, disabling it meanwhile).
            var select = Find<NSButton>(picker, "CloudDrivePicker_Select_Button");
            // Each poll queues a click on the main thread, which fires only if no click has
            // happened yet and the button is enabled. The event records that the single click
            // happened, and Wait(100) lets the poll see it.
            using var pressed = new ManualResetEventSlim();
            WaitUntil(() =>
            {
                Later(() => { if (!pressed.IsSet && select.Enabled) { pressed.Set(); select.PerformClick(null); } });
                return pressed.Wait(100);
            });
            // The select press opens a panel for where to save. Code 1 confirms it with the target
            // folder typed into the path field.
            User.Answer(1, target);

            // The folder's file arrives in the chosen folder as it is in the cloud.
            string Arrived() => Directory.EnumerateFiles(target, "notes.txt", SearchOption.AllDirectories).SingleOrDefault();
            // The search includes subfolders, so the file is found wherever under the target it is
            // written. Its bytes must equal the uploaded ones.
            WaitUntil(() => Arrived() != null && File.ReadAllBytes(Arrived()).SequenceEqual(bytes), 30);
        }

        [Fact]
        public void TheRestoreTabsRetryRequeuesAFailedDownloadThatThenArrives()
        {
            // A cloud file whose download failed.
            var bytes = Guid.NewGuid().ToByteArray();
            // The download record carries the same MD5 as the uploaded bytes. The record starts
            // Errored and visible so the Restore tab counts it as a failure.
            var md5 = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes));
            var upload = new UploadRequest { Name = "retry-" + Guid.NewGuid().ToString("N")[..8], FileSize = bytes.Length, Kind = "FILE", ParentNodeId = Resolve<INodeService>().GetRootNode().Result.NodeId, Method = System.Net.Http.HttpMethod.Post };
            var node = Resolve<ICloudDriveService>().UploadFile<UploadResponseNode>(upload, new MemoryStream(bytes), md5).Result.Data;
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), upload.Name)).FullName, "notes.txt");
            // The record points at notes.txt inside a new folder named after the cloud file, which
            // the later check polls for.
            Assert.True(Resolve<IManualDownloadDatabase>().AddDownloadRecord(new DownloadRecord { NodeId = node.NodeId, NodeKind = "FILE", Path = path, Size = bytes.Length, Md5 = md5, Status = TransferStatus.Errored, IsVisible = true }));
            StartWorkerAsync<ManualDownloaderWorker>().GetAwaiter().GetResult();
            var view = Open(Screen.Restore);

            // Clicked on the main thread once the failure is counted (the button is enabled).
            WaitUntil(() => OnMain(() =>
            {
                // Read and clicked in one main-thread call. The click may happen while the button
                // is still disabled, but the wait ends only after a click made while it was
                // enabled.
                var retry = Find<NSButton>(view, "DownloadView_RetryFailed_Button");
                var enabled = retry?.Enabled == true;
                retry?.PerformClick(null);
                return enabled;
            }));

            // Requeued, the downloader takes it on its next poll (15 s).
            WaitUntil(() => File.Exists(path) && File.ReadAllBytes(path).SequenceEqual(bytes), 45);
        }

        [Fact]
        public void TheOneTimeBackupsMenuRetriesItsFailedUploadsAndClearsItsHistoryOnceConfirmed()
        {
            // A failed upload under the one-time schedule ID, so it belongs to the one-time
            // backups row rather than any scheduled one.
            var failed = new UploadRecord { Path = Path.Combine(NewFolder(), "photo.jpg"), Size = 7, Status = TransferStatus.Errored, TargetType = TargetType.File, ScheduleId = OneTimeBackupItemsViewModel.OneTimeScheduleId };
            Resolve<IManualUploadDatabase>().SaveUploadRecord(failed);
            Resolve<IGlobalBackupTransferState>().Refresh();
            // The failure counted before the user opens the window.
            WaitUntil(() => Resolve<IGlobalBackupTransferState>().OneTimeBackupTransferState?.Stats.FailedCount > 0);
            var view = Open(Screen.Backup);

            WaitUntil(() => Descendants(view).OfType<OneTimeBackupItemView>().Any());
            // The retry item is found by its localized title on the single one-time row's menu.
            var retry = Descendants(view).OfType<OneTimeBackupItemView>().Single().Menu.Items.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_retryfailedbuttontitle);
            WaitUntil(() => retry.Enabled);
            OnMain(() => retry.PerformAction());

            // As with scheduled backups, leaving Errored is what shows the retry requeued the
            // upload.
            WaitUntil(() => Resolve<IManualUploadDatabase>().GetAll().Single(r => r.Path == failed.Path).Status != TransferStatus.Errored);

            // Clearing the history asks first.
            var done = new UploadRecord { Path = Path.Combine(NewFolder(), "photo.jpg"), Size = 7, Status = TransferStatus.Completed, TargetType = TargetType.File, ScheduleId = OneTimeBackupItemsViewModel.OneTimeScheduleId };
            // A completed record gives the clear-history item something to remove. The refresh
            // lets the row enable the item.
            Resolve<IManualUploadDatabase>().SaveUploadRecord(done);
            Resolve<IGlobalBackupTransferState>().Refresh();
            var clear = Descendants(view).OfType<OneTimeBackupItemView>().Single().Menu.Items.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle);
            WaitUntil(() => clear.Enabled);
            Later(() => clear.PerformAction());
            // Clear asks first. Code 1000 is the alert's first button, and the completed record
            // must then be gone from the store.
            User.Answer(1000);
            WaitUntil(() => Resolve<IManualUploadDatabase>().GetAll().All(r => r.Path != done.Path));
        }

        [Fact]
        public void AFolderDroppedOnTheBackupTabIsQueuedForTheCloudFolderPickedForIt()
        {
            var folder = NewFolder();
            var view = Open(Screen.Backup);
            // A fresh pasteboard declaring both a filenames type and a file URL type, holding the
            // folder's path as a property list.
            var pasteboard = new NSPasteboard();
            pasteboard.DeclareTypes(new[] { (string)NSPasteboard.NSFilenamesType, "public.file-url" }, null);
            pasteboard.SetPropertyListForType(NSArray.FromObjects(folder), NSPasteboard.NSFilenamesType);
            var drag = new NSDraggingInfo(pasteboard);

            OnMain(() =>
            {
                // The drop is simulated in steps on the main thread. The main view must accept a
                // copy, which shows a drop option view; that view must accept and perform the
                // drop.
                Assert.Equal(NSDragOperation.Copy, view.DraggingEntered(drag));
                var option = Find<StaticDragDropOptionView>(view);
                Assert.Equal(NSDragOperation.Copy, option.DraggingEntered(drag));
                Assert.True(option.PerformDragOperation(drag));
            });

            // The picker opens on the cloud's root, selected: the user presses select.
            WaitUntil(() => Descendants(view).OfType<NSTableView>().Any(t => t.Identifier == "_foldersTableView" && t.SelectedRow == 0));
            Click(view, "CloudDrivePicker_Select_Button");

            // Success is any upload record for the dropped folder's photo.
            WaitUntil(() => Resolve<IManualUploadDatabase>().GetAll().Any(r => r.Path == Path.Combine(folder, "photo.jpg")));
        }

        /// <summary>
        /// Both cases expect no drop. The Restore tab refuses files, and the Backup tab refuses
        /// plain text, and neither shows a drop option view.
        /// </summary>
        [Theory]
        [InlineData(Screen.Restore, true)]
        [InlineData(Screen.Backup, false)]
        public void DropsAreOfferedOnlyOnTheBackupTabAndOnlyForFiles(Screen screen, bool files)
        {
            var view = Open(screen);
            var pasteboard = new NSPasteboard();
            pasteboard.DeclareTypes(files ? new[] { (string)NSPasteboard.NSFilenamesType } : new[] { "public.utf8-plain-text" }, null);

            Assert.Equal(NSDragOperation.None, OnMain(() => view.DraggingEntered(new NSDraggingInfo(pasteboard))));
            Assert.Empty(Descendants(view).OfType<StaticDragDropOptionView>());
        }

        /// <summary>
        /// The expected text is a key plus an argument. For example, 90 seconds gives "minutes 2",
        /// which selects the minutes message formatted with "2", and 0 selects the calculating
        /// message.
        /// </summary>
        [Theory]
        [InlineData(0L, "calculating")]
        [InlineData(90L, "minutes 2")]
        [InlineData(5400L, "hours 2")]
        [InlineData(4 * 86400L, "days 3")]
        public void TheUploadsRowCountsWhatIsLeftAndRoundsTheTimeUp(long seconds, string time)
        {
            // A running backup with one pending upload, so the uploads row has something left to
            // count and is not hidden.
            var schedule = AddSchedule();
            Resolve<IManualUploadDatabase>().SaveUploadRecord(new UploadRecord { Path = Path.Combine(schedule.LocalPath, "photo.jpg"), Size = 7, TargetType = TargetType.File, ScheduleId = schedule.ScheduleId });
            var state = Resolve<IGlobalBackupTransferState>();
            state.Refresh();
            // The view model is disposed at the end of the test.
            using var uploads = Resolve<UploadsViewModel>();

            var parts = time.Split(' ');
            // Maps the case's key to the localized message. Any key other than calculating,
            // minutes or hours falls to the days message.
            var expected = parts[0] switch
            {
                "calculating" => Strings.clouddrive_desktop_calculating_time_remaining_message,
                "minutes" => string.Format(Strings.clouddrive_desktop_minutes_remaining_message, parts[1]),
                "hours" => string.Format(Strings.clouddrive_desktop_hours_remaining_message, parts[1]),
                _ => string.Format(Strings.clouddrive_desktop_days_remaining_message, parts[1]),
            };
            // The uploader of the app's container may refresh the state meanwhile: the time left is set again until shown.
            WaitUntil(() =>
            {
                // Setting the seconds inside the loop reasserts the value each poll, because a
                // refresh can overwrite it before the text updates.
                state.TotalUploadSecondsLeft = seconds;
                return uploads.TimeRemainingText == expected && !uploads.IsHidden;
            });
        }

        /// <summary>An album as the cloud keeps one.</summary>
        private sealed class AlbumMetadata : CloudDriveFolderMetadata
        {
            /// <summary>
            /// Overriding Kind makes the created folder an album rather than a plain folder.
            /// </summary>
            public override string Kind => "VISUAL_COLLECTION";
        }

        [Fact]
        public async Task AlbumSearchShowsTheMatchingAlbumsAndSaysWhenNoneMatch()
        {
            // The beach album's name is "beach" plus six hex digits. The mountains album reuses
            // those digits via name[5..], so only the beach name matches a search for the full
            // name.
            var name = "beach" + Guid.NewGuid().ToString("N")[..6];
            var root = (await Resolve<INodeService>().GetRootNode()).NodeId;
            foreach (var album in new[] { name, "mountains" + name[5..] })
            {
                // Each create must return data, confirming the cloud accepted the album.
                Assert.True((await Resolve<ICloudDriveService>().CreateFolder(new AlbumMetadata { Name = album, Parents = new List<string> { root } })).Data != null);
            }

            // Pulls the cloud's latest changes before the window opens so the album list can
            // include the two new albums.
            await Resolve<ICloudDriveChangesService>().GetLatestChanges();
            var view = Open(Screen.Restore);
            Click(view, "DownloadView_EmptyStateAlbums_Button");
            AlbumCollectionView albums = null;
            // A hidden collection counts as showing nothing. Otherwise the count comes from the
            // data source on the main thread.
            nint Shown() => albums.Hidden ? 0 : OnMain(() => ((NSCollectionViewDataSource)albums.DataSource).GetNumberofItems(albums, 0));
            // At least two, because albums from other tests in the shared container may be listed
            // too.
            WaitUntil(() => (albums = Find<AlbumCollectionView>(view)) != null && Shown() >= 2);
            var text = Find<NSTextField>(view, "SearchBar_TextField");
            var search = Find<NSButton>(view, "SearchConfirm_Button");

            OnMain(() =>
            {
                text.StringValue = name;
                search.PerformClick(null);
            });
            // Searching for the full beach name leaves just one album.
            WaitUntil(() => Shown() == 1);

            OnMain(() =>
            {
                search.PerformClick(null); // clear
                text.StringValue = "zzz";
                search.PerformClick(null);
            });
            // A search matching no album shows nothing plus a message formatted with the search
            // text.
            WaitUntil(() => Shown() == 0);
            Assert.Contains(Descendants(view).OfType<NSTextField>(), f => f.StringValue == string.Format(Strings.clouddrive_desktop_restore_noalbumsfromsearch, "zzz"));
        }

        [Fact]
        public async Task CoversOfFewerThanTenAlbumsReachTheAlbumPickerOnTheMainThread()
        {
            // One album, so the picker holds fewer than ten, the case this test covers.
            var name = "lake" + Guid.NewGuid().ToString("N")[..6];
            var root = (await Resolve<INodeService>().GetRootNode()).NodeId;
            Assert.True((await Resolve<ICloudDriveService>().CreateFolder(new AlbumMetadata { Name = name, Parents = new List<string> { root } })).Data != null);
            await Resolve<ICloudDriveChangesService>().GetLatestChanges();
            // The main-thread scheduler the start gives ReactiveUI (App), which this container leaves unset.
            var rxMain = ReactiveUI.RxApp.MainThreadScheduler;
            // Reads a non-public static scheduler by reflection from the app's assembly and
            // installs it as ReactiveUI's main-thread scheduler. The finally block puts back the
            // one found here.
            ReactiveUI.RxApp.MainThreadScheduler = (System.Reactive.Concurrency.IScheduler)typeof(App).Assembly.GetType("Amazon.CloudDrive.Services.Scheduler").GetProperty("MainThreadScheduler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            try
            {
                using var picker = Resolve<Amazon.CloudDrive.UI.AlbumPicker.AlbumPickerViewModel>();
                await picker.LoadAlbums();
                var album = picker.Albums.Single(a => a.AlbumMetadata.Title == name);
                // The same array instance is published and compared by reference, so only this
                // event's covers count.
                var covers = new[] { Amazon.CloudDrive.Services.Photos.Cover.AsEmptyAlbum() };
                var onMain = false;
                // Pickers of earlier jobs share the albums and set them too, off the main thread in this container.
                album.PropertyChanged += (_, _) => onMain |= album.Covers == covers && NSThread.IsMain;

                // The covers-ready event is published from the test thread. The handler records
                // whether the album received these covers while on the main thread.
                Resolve<IEventService>().Publish(new Amazon.CloudDrive.Services.Events.Models.AlbumCoversReadyEvent(album.AlbumMetadata.NodeId, covers));

                WaitUntil(() => onMain, 10);
            }
            finally
            {
                ReactiveUI.RxApp.MainThreadScheduler = rxMain;
            }
        }

        [Fact]
        public void SyncUsersGetTheMigrationBannerThatAsksToMigrate()
        {
            var settings = Resolve<ICustomerSettings>();
            var mode = settings.AppMode;
            Experiment("ShowSyncToBackupMigrationBanner", true);
            // The OR adds the sync flag and keeps the other mode flags. The finally block restores
            // the exact prior mode.
            settings.AppMode = mode | AppMode.Sync;
            try
            {
                var started = new List<SyncToBackupMigrationIntent>();
                // Intents may be published off the test thread, so the list is locked both when
                // adding and when counted.
                using var _ = Resolve<IEventService>().Subscribe(e => { if (e is SyncToBackupMigrationIntent i) lock (started) started.Add(i); });
                // The window is opened only after the app's settings report the experiment's T1
                // treatment, so the banner's condition already holds.
                WaitUntil(() => Resolve<IAppSettings>().ShowSyncToBackupMigrationBanner?.TreatmentT1 == 1);
                var view = Open(Screen.Backup);

                WaitUntil(() => Descendants(view).OfType<SyncToBackupMigrationBannerView>().Any(b => !b.Hidden));
                Click(view, "MainViewSyncToBackupMigrationBanner_OpenDialog_CTA");
                // Exactly one migration intent must come from the banner's button.
                WaitUntil(() => started.Count == 1);
                // The migration asks first; the user says no.
                var asked = User.Answer(Strings.clouddrive_desktop_no);
                // The alert just answered no must be the migration confirmation, recognized by its
                // text.
                Assert.Contains(Descendants(asked.ContentView).OfType<NSTextField>(), f => f.StringValue == Strings.clouddrive_desktop_synctobackupmigrationconfirmation);
            }
            finally
            {
                settings.AppMode = mode;
            }
        }

        [Fact]
        public void InTheSimplifiedLayoutARowsOverflowMenuOpensTheEditSheetWhoseAutoUploadCheckboxTicksAndSavesTheInterval()
        {
            Experiment("EnableCXUploadSimplification", true);
            // Waits for the settings to pick up the file change before the window reads them.
            WaitUntil(() => Resolve<IAppSettings>().EnableCXUploadSimplification?.TreatmentT1 == 1);
            try
            {
                // A backup that uploads at once.
                var schedule = AddSchedule(paused: true);
                var view = Open(Screen.Backup);
                var table = Find<NSTableView>(view, "BackupView_ScheduledBackupsList_Table");
                // Unlike the earlier row lookup, this one runs on the main thread.
                ScheduledBackupItemView Row() => OnMain(() => Enumerable.Range(0, (int)table.RowCount).Select(i => table.GetView(0, i, true)).OfType<ScheduledBackupItemView>()
                    .FirstOrDefault(r => Descendants(r).OfType<NSTextField>().Any(f => f.StringValue.Contains(Path.GetFileName(schedule.LocalPath)))));
                WaitUntil(() => Row() != null);

                // The row's overflow button opens its menu in a window of its own; the user picks edit.
                Click(Row(), "BackupView_OverflowMenu_Button");
                // The overflow menu is not an NSMenu here. Its items are views in a visible window
                // of their own, so every visible window is searched.
                CustomPopupMenuItem edit = null;
                WaitUntil(() => (edit = NSApplication.SharedApplication.Windows.Where(w => w.IsVisible).SelectMany(w => Descendants(w.ContentView)).OfType<CustomPopupMenuItem>()
                    .FirstOrDefault(i => i.Identifier == "BackupView_EditUploadSettings_MenuItem")) != null);
                OnMain(() =>
                {
                    // Entering and then releasing the mouse on the item is what triggers it.
                    edit.MouseEntered(new NSEvent());
                    edit.MouseUp(new NSEvent());
                });
                var window = view.Window;
                WaitUntil(() => window.AttachedSheet != null);

                // Automatic upload is ticked; a click unticks it and save keeps the backup's new interval.
                var sheet = window.AttachedSheet.ContentView;
                var autoUpload = Find<NSButton>(sheet, "BackupView_SettingsAutoUpload_Checkbox");
                // A paused backup was saved with the immediate interval, so automatic upload
                // starts ticked.
                Assert.Equal(NSCellStateValue.On, autoUpload.State);
                OnMain(() => autoUpload.PerformClick(null));
                Assert.Equal(NSCellStateValue.Off, autoUpload.State);
                // Save raises a question about the changed interval. The action goes through Later
                // so User.Answer can pick upload later.
                Later(() => Find<NSButton>(sheet, "BackupView_SettingsSave_Button").PerformClick(null));
                User.Answer(Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadlater);
                // After save, the stored interval must differ from the immediate expression.
                Assert.NotEqual(IntervalOptionEnumExtensions.ImmediateIntervalExpression.ToString(), Resolve<ISchedulesManager>().GetScheduleRecordById(schedule.ScheduleId).Interval);
            }
            finally
            {
                // Removing the experiment and waiting for the settings to drop T1 keeps it from
                // leaking into later tests.
                Experiment("EnableCXUploadSimplification", false);
                WaitUntil(() => Resolve<IAppSettings>().EnableCXUploadSimplification?.TreatmentT1 != 1);
            }
        }
    }
}
