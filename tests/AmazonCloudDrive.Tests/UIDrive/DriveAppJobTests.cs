/*
 * Drives the drive window and the menu bar in an app container signed in against the local server,
 * and checks what a user sees: drops on the backup tab, the sync item and the migration banner,
 * the sync tab from the nav menu, a forced and a failed sync-to-backup migration, a backup row's
 * menu, and the menu bar following a pause. Each helper that changes shared state (remote
 * settings, sync mode, schedules, workers) registers an undo. Dispose closes the window and waits
 * for it before running the undos. Since the app reacts on workers and the main thread, most
 * checks poll with WaitUntil, and controls are looked up in the view tree again on each poll
 * rather than kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews;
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
    /// The drive window and the menu bar as the app opens them, from its own container signed in
    /// against the local server, worked through the stand-in's controls.
    /// </summary>
    [Collection(AppContainer.Collection)]
    public class DriveAppJobTests : IDisposable
    {
        /// <summary>
        /// Injected by the collection fixture; each test signs in against it first.
        /// </summary>
        private readonly LocalServerFixture _server;
        /// <summary>
        /// Restores shared state after each test: restores run in the order they were added, while
        /// worker stops are inserted at index 0 so they run first.
        /// </summary>
        private readonly List<Action> _undo = new List<Action>();

        public DriveAppJobTests(LocalServerFixture server) => _server = server;

        public void Dispose()
        {
            AppContainer.Resolve<IDriveWindowService>().Close();
            // Closed before the next job: it may work on the main thread, which the close keeps busy.
            WaitUntil(() => !AppContainer.Resolve<IDriveWindowService>().IsOpen);
            // Runs front to back, so workers stop before the settings and schedules they read are
            // put back.
            _undo.ForEach(undo => undo());
        }

        private static DriveMainView OpenedWindow() => AppUi.DriveWindow();

        /// <summary>The remote app settings, as the settings worker saves them, for this test.</summary>
        private void AppSettings(string json)
        {
            // Writes the JSON where the settings file is kept in local storage and reloads the
            // live AppSettings from it; the undo writes an empty object and reloads, so later
            // tests see no treatments.
            var file = Path.Combine(AppContainer.Resolve<IAppInfo>().LocalStoragePath, Amazon.CloudDrive.Infrastructure.AppSettings.SettingsFile);
            File.WriteAllText(file, json);
            var settings = (AppSettings)AppContainer.Resolve<IAppSettings>();
            settings.Reload();
            _undo.Add(() => { File.WriteAllText(file, "{}"); settings.Reload(); });
        }

        /// <summary>The customer syncs a folder holding one photo.</summary>
        private string SyncOn()
        {
            var settings = AppContainer.Resolve<ICustomerSettings>();
            // A fresh temp folder holding a one-byte a.jpg, so the sync folder is not empty.
            var folder = Directory.CreateTempSubdirectory("sync").FullName;
            File.WriteAllBytes(Path.Combine(folder, "a.jpg"), new byte[] { 1 });
            // The old mode is kept for the undo, and Sync is OR-ed in so other mode flags keep
            // their values.
            var mode = settings.AppMode;
            settings.SyncPath = folder;
            settings.AppMode = mode | AppMode.Sync;
            _undo.Add(() =>
            {
                (settings.AppMode, settings.HasSyncBeenMigratedToBackup) = (mode, false);
                var schedules = AppContainer.Resolve<ISchedulesManager>();
                var record = schedules.GetScheduleRecordByPath(folder);
                if (record != null)
                {
                    schedules.DeleteScheduleRecord(record);
                }
            });
            return folder;
        }

        /// <summary>The start runs the event handlers (the intents' handlers) through the workers' machine.</summary>
        private async Task HandlersRun()
        {
            var workers = AppContainer.Resolve<IWorkersStateMachine>();
            // AddAndStart must report success; the stop goes to the front of the undo list.
            Assert.True(await workers.AddAndStart<EventHandlerWorker>());
            _undo.Insert(0, () => workers.Stop<EventHandlerWorker>().Wait());
            // Other jobs may have left the transfers paused.
            await workers.ResumeAll();
            // Handlers count as running only once the aggregated worker state is Running.
            WaitUntil(() => workers.GlobalState == AggregatedWorkerState.Running);
        }

        [Fact]
        public async Task TheWindowOpenedAtTheStartTakesDropsOnItsBackupTab()
        {
            // Signs in, then runs the startup task that shows the drive window, with an empty
            // argument list.
            await AppContainer.SignInAsync(_server);

            await AppContainer.Resolve<ShowDriveWindowStartupTask>().Run(StartupContext.Parse(new string[0]));

            var view = OpenedWindow();
            // A pasteboard of its own, holding the temp directory as a file name, makes the
            // dragging info; DraggingEntered is polled until the window answers Copy, and then a
            // DragDropOverlayView, matched by type name, must be in the view tree.
            var pasteboard = new NSPasteboard();
            pasteboard.DeclareTypes(new[] { (string)NSPasteboard.NSFilenamesType }, null);
            pasteboard.SetPropertyListForType(NSArray.FromObjects(Path.GetTempPath()), NSPasteboard.NSFilenamesType);
            WaitUntil(() => view.DraggingEntered(new NSDraggingInfo(pasteboard)) == NSDragOperation.Copy);
            Assert.Contains(Descendants(view), v => v.GetType().Name == "DragDropOverlayView");
        }

        [Fact]
        public async Task ASyncUserSeesTheSyncItemOnceAndTheMigrationBannerAsTheWindowOpens()
        {
            await AppContainer.SignInAsync(_server);
            // The banner treatment is on before sync is turned on and the window opens from the
            // status popup.
            AppSettings("{\"ShowSyncToBackupMigrationBanner\": {\"treatmentControl\": 0, \"treatmentT1\": 1, \"treatmentT2\": 0}}");
            SyncOn();

            AppContainer.Resolve<IDriveWindowService>().Show(new DriveWindowParams { InitialScreen = Screen.Backup, LaunchSource = DriveWindowLaunchSource.FromStatusPopup });

            var view = OpenedWindow();
            // Exactly one banner, and then exactly one SyncItem button: opening with sync already
            // on must not add the item twice.
            WaitUntil(() => Descendants(view).OfType<SyncToBackupMigrationBannerView>().Count() == 1);
            Assert.Single(Descendants(view).OfType<NSButton>(), b => b.Identifier == "SyncItem");
        }

        [Fact]
        public async Task AUserWhoTurnsSyncOnWithTheWindowOpenGetsTheSyncTabFromTheNavMenu()
        {
            // A full start of the app, unlike the sign-in alone that other tests use.
            await AppUi.StartAsync(_server);
            AppContainer.Resolve<IDriveWindowService>().Show(new DriveWindowParams { InitialScreen = Screen.Backup, LaunchSource = DriveWindowLaunchSource.FromNavMenu });
            var view = OpenedWindow();
            // Looked up on each call, because the item comes and goes with the sync mode.
            NSButton Sync() => Descendants(view).OfType<NSButton>().SingleOrDefault(b => b.Identifier == "SyncItem");
            // Off while the window is open (another job may have left it on): the item goes.
            AppContainer.Resolve<ICustomerSettings>().AppMode &= ~AppMode.Sync;
            WaitUntil(() => Sync() == null);

            SyncOn();

            WaitUntil(() => Sync() != null);
            // Clicked on the main thread, which AppKit controls require.
            AppUi.OnMain(() => Sync().PerformClick(null));
            // The tabs: restore, sync, backup.
            var tabs = Descendants(view).OfType<NSTabView>().Single(t => t.Identifier == "MainView");
            // Items[1] is the sync tab.
            WaitUntil(() => tabs.Selected == tabs.Items[1]);
        }

        [Fact]
        public async Task AForcedMigrationTurnsTheSyncFolderIntoABackup()
        {
            await AppContainer.SignInAsync(_server);
            var folder = SyncOn();
            var settings = AppContainer.Resolve<ICustomerSettings>();
            // Handlers run before the remote setting changes, so the migration can only come from
            // the app reacting while it runs.
            await HandlersRun();

            // The remote settings turn the migration on while the app runs.
            AppSettings("{\"EnableForceSyncToBackupMigration\": {\"treatmentControl\": 0, \"treatmentT1\": 1, \"treatmentT2\": 0}}");

            // The migration shows three ways: the migrated flag, Sync cleared from AppMode, and a
            // schedule record for the old sync folder's path.
            WaitUntil(() => settings.HasSyncBeenMigratedToBackup);
            Assert.False(settings.AppMode.HasFlag(AppMode.Sync));
            WaitUntil(() => AppContainer.Resolve<ISchedulesManager>().GetScheduleRecordByPath(folder) != null);
        }

        [Fact]
        public async Task AMigrationConfirmedForASyncFolderThatCannotBecomeABackupSaysItFailedInTheWindow()
        {
            await AppUi.StartAsync(_server);
            AppSettings("{\"ShowSyncToBackupMigrationBanner\": {\"treatmentControl\": 0, \"treatmentT1\": 1, \"treatmentT2\": 0}}");
            var folder = SyncOn();
            // A folder inside the sync folder is backed up already: the sync folder would overlap it.
            var schedules = AppContainer.Resolve<ISchedulesManager>();
            // The subfolder's backup is saved paused, with a five-minute interval.
            var record = new ScheduleRecord { ScheduleId = Guid.NewGuid().ToString("N"), LocalPath = Directory.CreateDirectory(Path.Combine(folder, "photos")).FullName, Interval = "* 0/5 * * * * *", IsPaused = true };
            schedules.SaveScheduleRecord(record);
            _undo.Add(() => schedules.DeleteScheduleRecord(record));
            AppContainer.Resolve<IDriveWindowService>().Show(new DriveWindowParams { InitialScreen = Screen.Backup, LaunchSource = DriveWindowLaunchSource.FromNavMenu });
            var view = OpenedWindow();
            NSButton Migrate() => Descendants(view).OfType<NSButton>().SingleOrDefault(b => b.Identifier == "MainViewSyncToBackupMigrationBanner_OpenDialog_CTA");
            // While a sync runs the app asks to wait instead.
            WaitUntil(() => Migrate() != null && !AppContainer.Resolve<IAppStatus>().IsSyncing);

            // The banner's button opens a confirmation, which is answered yes.
            AppUi.OnMain(() => Migrate().PerformClick(null));
            User.Answer(Strings.clouddrive_desktop_yes);

            // Null while no sheet is attached, so the poll goes on until the result modal appears
            // on the window.
            NSView Text(string identifier) => view.Window.AttachedSheet == null ? null : Descendants(view.Window.AttachedSheet.ContentView).SingleOrDefault(v => v.Identifier == identifier);
            // The sheet's title must be the migration failure title.
            WaitUntil(() => (Text("LiteModalView_Title_Text") as NSTextField)?.StringValue == Strings.clouddrive_desktop_synctobackupmigration_fail_title);
            // The modal's primary button is pressed on the main thread before the test ends.
            AppUi.OnMain(() => ((NSButton)Text("LiteModalView_Primary_Button")).PerformClick(null));
        }

        [Fact]
        public async Task AnIdleRowOffersScanNowAndItsTextAndMenuFollowPauseAndResume()
        {
            await AppContainer.SignInAsync(_server);
            var schedules = AppContainer.Resolve<ISchedulesManager>();
            // The backup uploads into the remote root folder of the signed-in account.
            var root = await AppContainer.Resolve<Amazon.CloudDrive.Services.ICloudDriveStorageService>().GetRootFolder();
            var record = new ScheduleRecord { ScheduleId = Guid.NewGuid().ToString("N"), LocalPath = Directory.CreateTempSubdirectory("backup").FullName,
                // As the window's load sets every backup (a later change of interval would resume it).
                Interval = IntervalOptionEnumExtensions.ImmediateIntervalExpression.ToString(), DestinationNodeId = root.NodeId };
            schedules.SaveScheduleRecord(record);
            _undo.Add(() => schedules.DeleteScheduleRecord(record));
            var backups = AppContainer.Resolve<IGlobalBackupTransferState>();
            // The global backup state is refreshed after the record is saved and before the
            // handlers and the window start.
            backups.Refresh();
            await HandlersRun();
            AppContainer.Resolve<IDriveWindowService>().Show(new DriveWindowParams { InitialScreen = Screen.Backup, LaunchSource = DriveWindowLaunchSource.FromNavMenu });

            // The window's table of scheduled backups; the row is matched by a text field equal to
            // the folder's name, and the last match is taken.
            var table = Descendants(OpenedWindow()).OfType<NSTableView>().Single(t => t.Identifier == "BackupView_ScheduledBackupsList_Table");
            // The list reloads as the schedules change: the row and its menu are looked up each time.
            ScheduledBackupItemView Row() => Enumerable.Range(0, (int)table.RowCount).Select(i => table.GetView(0, i, true)).OfType<ScheduledBackupItemView>()
                .LastOrDefault(r => Descendants(r).OfType<NSTextField>().Any(f => f.StringValue == Path.GetFileName(record.LocalPath)));
            NSMenuItem Item(string title) => Row()?.Menu?.Items.SingleOrDefault(i => i.Title == title);
            var (pause, resume, scan) = (Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule, Strings.clouddrive_desktop_statuswindow_scheduletab_resumeschedule,
                Strings.clouddrive_desktop_statuswindow_scheduletab_scannowbutton);
            // Paused means pause hidden, resume shown, Scan now disabled and the upper-cased
            // paused label present; unpaused is the reverse, with no label.
            bool Shows(bool paused) => Item(pause)?.Hidden == paused && Item(resume)?.Hidden == !paused && (paused ? Item(scan)?.Enabled == false : true)
                && Descendants(Row()).OfType<NSTextField>().Any(f => f.StringValue == Strings.clouddrive_desktop_statuswindow_scheduletab_paused.ToUpperInvariant()) == paused;
            // The row starts idle and unpaused, with Scan now enabled.
            WaitUntil(() => Shows(paused: false) && Item(scan)?.Enabled == true);

            // Scan now queues a scan of the schedule that uploads at once (while the row is idle: the
            // scanner shared with other jobs may hold its next scans queued a while).
            var queued = new List<BackupScanRequest>();
            // Collects every queued scan request from the event bus under a lock, because events
            // may arrive off the test thread.
            using var _ = AppContainer.Resolve<Amazon.CloudDrive.Services.IEventService>().OfType<ScheduleBackupRequestQueueEvent>().Subscribe(e => { lock (queued) { queued.Add(e.ScanRequest); } });
            using var __ = AppUi.WatchForcedScan(record.ScheduleId, out var scanned);
            Item(scan).PerformAction();
            // Scan now must queue a forced scan for this schedule, with uploads not deferred.
            WaitUntil(() => { lock (queued) { return queued.Any(r => r.Record.ScheduleId == record.ScheduleId && r.ForceScan && !r.DeferUploads); } });

            // The scanner takes the requests (resuming asks for a scan too).
            var workers = AppContainer.Resolve<IWorkersStateMachine>();
            // The scanner starts only after the request was seen queued.
            Assert.True(await workers.AddAndStart<BackupScannerWorker>());
            _undo.Insert(0, () => workers.Stop<BackupScannerWorker>().Wait());
            // Paused once Scan now has run (a forced scan resumes its schedule).
            WaitUntil(scanned);
            // Pause is used only once it is enabled again after the scan.
            WaitUntil(() => Item(pause)?.Enabled == true);
            Item(pause).PerformAction();
            WaitUntil(() => Shows(paused: true));
            // The pause must also be saved in the stored schedule record.
            Assert.True(schedules.GetScheduleRecordById(record.ScheduleId).IsPaused);

            // Resuming must bring back the unpaused menu and drop the label.
            Item(resume).PerformAction();
            WaitUntil(() => Shows(paused: false));
        }

        [Fact]
        public async Task TheMenuBarIconAndTooltipFollowAPauseOfTheTransfers()
        {
            await AppContainer.SignInAsync(_server);
            await HandlersRun();
            // Built on the main thread, as the app builds it: it reads the status on the main thread while subscribing.
            var menuBar = AppUi.OnMain(() => new MenuBarStatusItemViewController(AppContainer.Resolve<IAppStatus>(), AppContainer.Resolve<PreloadedMenuBarController>(),
                AppContainer.Resolve<MenuBarController>(), AppContainer.Resolve<Mutable<Amazon.CloudDrive.Services.PopupNotificationCenter.IPopupNotificationCenter>>(), AppContainer.Resolve<Amazon.CloudDrive.IEnvironment>()));
            // Disposed with the undos, so its subscriptions end with the test.
            _undo.Add(menuBar.Dispose);
            // The status item's view is a button whose tooltip and image name show the app's
            // status.
            var button = (NSButton)menuBar.StatusItemView;
            // Notices left by other jobs would outrank the pause.
            AppContainer.Resolve<Amazon.CloudDrive.Services.PopupNotificationCenter.IPopupNotificationCenter>().ElapsePredicate(_ => true);
            // The tooltip must be the hover text formatted with the status message, and the image
            // must be the named icon.
            bool Shows(string message, string icon) => button.ToolTip == string.Format(Strings.clouddrive_desktop_contextmenu_hover_status_message, message) && button.Image?.Name == icon;
            // Not paused at first, since HandlersRun resumed the workers.
            WaitUntil(() => !Shows(Strings.clouddrive_desktop_syncwindow_syncpaused, "pause_mac_blk"));
            var workers = AppContainer.Resolve<IWorkersStateMachine>();
            // The app menu's first item pauses, and offers resume when the menu opens again.
            var appMenu = AppContainer.Resolve<MenuBarController>();
            // Initialize builds the app menu; each pop-up is polled until item 0 reads Pause while
            // running and Resume while paused.
            appMenu.Initialize();
            var menu = appMenu.AppMenu;
            menu.PopUpMenu(null, default, null);
            WaitUntil(() => menu.ItemAt(0).Title == Strings.clouddrive_desktop_pause);

            // Pause from the menu, then cancel tracking so the menu closes; the icon and tooltip
            // must turn to paused.
            menu.ItemAt(0).PerformAction();
            menu.CancelTracking();
            WaitUntil(() => Shows(Strings.clouddrive_desktop_syncwindow_syncpaused, "pause_mac_blk"));
            menu.PopUpMenu(null, default, null);
            WaitUntil(() => menu.ItemAt(0).Title == Strings.clouddrive_desktop_resume);
            menu.CancelTracking();

            // Resuming through the workers, not the menu, must clear the paused icon and tooltip.
            await workers.ResumeAll();
            WaitUntil(() => !Shows(Strings.clouddrive_desktop_syncwindow_syncpaused, "pause_mac_blk"));
        }
    }
}
