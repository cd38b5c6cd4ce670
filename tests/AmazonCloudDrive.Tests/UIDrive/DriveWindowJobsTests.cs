using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.ScheduledBackupConfigurationView;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.UI.DriveWindow.DragDrop;
using Foundation;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.UI.SyncToBackupMigrationBanner;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.IntentHandlers;
using Amazon.CloudDrive.UI.Intents;
using AmazonCloudDrive.Tests.UI;
using AppKit;
using Autofac;
using Xunit;

namespace AmazonCloudDrive.Tests.UIDrive
{
    /// <summary>
    /// The drive window as ShowDriveWindowIntent opens it, from the UI modules the app registers,
    /// worked through its controls.
    /// </summary>
    /// <remarks>UiContainer points the app's statics at its own container: this class runs alone.</remarks>
    [CollectionDefinition(nameof(DriveWindowJobsTests), DisableParallelization = true)]
    [Collection(nameof(DriveWindowJobsTests))]
    public class DriveWindowJobsTests : IClassFixture<UiContainer>, IDisposable
    {
        private readonly UiContainer _ui;
        private readonly ILifetimeScope _scope;
        private readonly ISchedulesManager _schedules = Fake<ISchedulesManager>.Create();
        private readonly IManualUploadDatabase _uploads = Fake<IManualUploadDatabase>.Create();
        private readonly DownloadRecorder _downloads = new DownloadRecorder();

        public DriveWindowJobsTests(UiContainer ui)
        {
            _ui = ui;
            // Other classes point the app's statics at their own containers: back to this one.
            var app = typeof(App);
            app.GetField("_container", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, ui.Container);
            app.GetProperty(nameof(App.DependencyLocator)).SetValue(null, new AutofacDependencyResolver(ui.Container));
            var status = ui.Container.Resolve<IAppStatus>();
            Fake<IAppStatus>.Of(status).Values["IsCustomerSignedIn"] = true;
            Fake<IWorkersStateMachine>.Of(status.WorkersStateMachine).Values["GlobalState"] = AggregatedWorkerState.Running;
            // The migration banner's experiment is on for every device.
            var settings = Path.Combine(ui.Folder, "drive-app-settings.json");
            File.WriteAllText(settings, "{\"ShowSyncToBackupMigrationBanner\": {\"treatmentControl\": 0, \"treatmentT1\": 1, \"treatmentT2\": 0}}");
            var appSettings = new AppSettings(new SettingsDatabase(settings));
            // UiContainer lends other windows a bare drive window; here the real one and its view model.
            _scope = ui.Container.BeginLifetimeScope(b =>
            {
                b.RegisterModule<DragDropModule>();
                b.RegisterInstance(appSettings).As<IAppSettings>();
                b.RegisterType<RemoteExperimentHelper>().As<IRemoteExperimentHelper>();
                b.RegisterInstance(new OutageSettings(new SettingsDatabase(Path.Combine(ui.Folder, "outage-settings.json")))).As<IOutageSettings>();
                // A singleton of the drive window module, here on this scope's transfer state.
                b.RegisterType<BackupItemsViewModel>().SingleInstance();
                b.RegisterInstance(_schedules);
                b.RegisterInstance(_uploads);
                b.RegisterInstance(Fake<IEnvironment>.Create(f => f.Values["OSVersion"] = new Version(14, 0)));
                b.RegisterInstance(_downloads).As<IManualDownloadService>();
                // The cloud holds one folder; the user answers the folder panels.
                var root = new PathNode(new Node { NodeId = "folder1", Name = "Folder 1", Kind = "FOLDER" }, 0);
                // (the restore tab takes its picker from the app's locator, on the fixture's container)
                var nodes = ui.Container.Resolve<INodeService>();
                // (a click on it loads its branch)
                Fake<INodeService>.Of(nodes).Values["GetRootBranch"] = Fake<INodeService>.Of(nodes).Values["GetNodeBranch"] = Task.FromResult(new NodeBranch { Current = root, Children = new List<PathNode>() });
                b.RegisterInstance(nodes);
                b.RegisterInstance(_enumeration.Proxy);
                b.RegisterType<DialogService>().As<IDialogService>();
                b.RegisterType<TickTockTimer>().AsSelf().SingleInstance();
                b.RegisterType<GlobalBackupTransferState>().As<IGlobalBackupTransferState>().SingleInstance();
                b.RegisterType<DriveWindowViewModel>().ExternallyOwned();
                b.RegisterType<BackupConfigurationWindowService>().As<IAsyncWindowService<BackupConfigurationParams>>().SingleInstance();
                b.RegisterType<WindowQueue<BackupConfigurationParams>>().As<IWindowQueue<BackupConfigurationParams>>().SingleInstance();
                b.RegisterType<DriveWindowService>().As<IDriveWindowService>().As<IDriveWindowController>().As<ICloudNodeProvider>().SingleInstance();
            });
        }

        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public void Dispose()
        {
            _subscriptions.ForEach(s => s.Dispose());
            _scope.Resolve<IDriveWindowService>().Close();
            _scope.Dispose();
            // Each test's settings watch their file, an inotify instance each (128 a user): the
            // watchers nothing holds any more are let go now rather than at some later collection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
            }

            Assert.True(condition());
        }

        private static IEnumerable<NSView> Descendants(NSView view) => view.Subviews.SelectMany(v => Descendants(v).Prepend(v));

        private DriveMainView Open(Screen screen)
        {
            var service = _scope.Resolve<IDriveWindowService>();
            var handler = new ShowDriveWindowIntentHandler(service);
            handler.Subscribe(_ui.Bus);
            _subscriptions.Add(handler);
            _ui.Bus.Publish(new ShowDriveWindowIntent(screen, DriveWindowLaunchSource.FromNavMenu));
            WaitUntil(() => service.IsOpen);
            return NSApplication.SharedApplication.Windows.Select(w => w.ContentViewController).OfType<DriveMainViewController>().Last().View;
        }

        /// <summary>The intents of one type published on the app's bus while the test runs.</summary>
        private List<T> Published<T>()
        {
            var seen = new List<T>();
            // Views publish on App.EventService, which keeps the bus of the first container that asked.
            foreach (var bus in new[] { _ui.Bus, App.EventService }.Distinct())
            {
                _subscriptions.Add(bus.OfType<T>().Subscribe(e => { lock (seen) { seen.Add(e); } }));
            }
            return seen;
        }

        private static T Find<T>(NSView view, string identifier = null) where T : NSView =>
            Descendants(view).OfType<T>().First(v => identifier == null || v.Identifier == identifier);

        [Fact]
        public void OpensOnTheAskedTabAndTheNavMenuSwitchesTabs()
        {
            var view = Open(Screen.Backup);
            var tabs = Find<NSTabView>(view, "MainView");
            WaitUntil(() => Descendants(tabs.Selected.View).OfType<BackupScreenView>().Any());

            Find<NSButton>(view, "DownloadItem").PerformClick(null);

            WaitUntil(() => tabs.Selected.View.Identifier == nameof(RestoreTabItemViewController));
        }

        [Fact]
        public void BackupTabAddOpensTheSettingsSheetOnTheChosenFolderAndSavesIt()
        {
            var asked = Published<ShowBackupConfigurationWindowIntent>();
            var saved = Published<ConfigureBackupActionIntent>();
            var handler = new ShowBackupConfigurationWindowIntentHandler(_scope.Resolve<IDriveWindowService>(), _scope.Resolve<IExternalDriveService>(),
                _ui.CustomerSettings, _scope.Resolve<IAllowedScheduleFolderStrategy>(), _scope.Resolve<IWindowQueue<BackupConfigurationParams>>());
            handler.Subscribe(_ui.Bus);
            _subscriptions.Add(handler);
            // The settings view model is a singleton of the app's container: its path mapper suggests where the folder goes.
            Fake<IBackupPathMapper>.Of(_ui.Container.Resolve<IBackupPathMapper>()).Values["GetSuggestedCloudPathSegmentsForLocalPath"] = new[] { "Backup", "Pictures" };
            var view = Open(Screen.Backup);
            var window = NSApplication.SharedApplication.Windows.Last(w => w.ContentViewController is DriveMainViewController);

            // Cancel in the folder panel opens nothing; then a folder typed into it and OK.
            Find<NSButton>(view, "BackupView_AddBackup_Button").PerformClick(null);
            User.Answer(0);
            Find<NSButton>(view, "BackupView_AddBackup_Button").PerformClick(null);
            User.Dialog();
            Assert.Null(window.AttachedSheet);
            User.Answer(1, _ui.PicturesPath);

            WaitUntil(() => window.AttachedSheet != null);
            var sheet = window.AttachedSheet.ContentView;
            Assert.All(asked, a => Assert.Equal(BackupConfigurationMode.Create, a.BackupConfigurationParams.BackupConfigurationMode));
            Assert.Equal(_ui.PicturesPath, Find<NSTextField>(sheet, "BackupView_SettingsBackupPath_Text").StringValue);
            Find<NSButton>(sheet, "BackupView_SettingsSave_Button").PerformClick(null);

            WaitUntil(() => saved.Count == 1);
            Assert.Equal(CloseAction.ApplyAndClose, saved[0].CloseActionType);
            Assert.Equal(_ui.PicturesPath, saved[0].BackupConfigurationViewModel.BackupItem.Path);
        }

        /// <summary>One scheduled backup of the Pictures folder, as the schedules and the upload database hold it.</summary>
        private void AddSchedule(bool paused)
        {
            var record = new ScheduleRecord { ScheduleId = "s1", LocalPath = _ui.PicturesPath, Interval = "* 0/5 * * * * *", IsPaused = paused };
            var schedules = Fake<ISchedulesManager>.Of(_schedules);
            schedules.Values["ListSchedules"] = new IScheduleRecord[] { record };
            schedules.Values["GetScheduleRecordById"] = record;
            Fake<IManualUploadDatabase>.Of(_uploads).Values["GetGlobalStatsWithMultipart"] = Array.Empty<BackupTransferStatsValue>();
            _scope.Resolve<IGlobalBackupTransferState>().Refresh();
        }

        private static ScheduledBackupItemView ScheduledItem(NSView view)
        {
            var table = Find<NSTableView>(view, "BackupView_ScheduledBackupsList_Table");
            WaitUntil(() => table.RowCount == 1);
            return (ScheduledBackupItemView)table.GetView(0, 0, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ARunningScheduleOffersPauseAndAPausedOneResume(bool paused)
        {
            AddSchedule(paused);
            var menu = ScheduledItem(Open(Screen.Backup)).Menu.Items;
            var pause = menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule);
            var resume = menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_scheduletab_resumeschedule);

            WaitUntil(() => pause.Hidden == paused && resume.Hidden == !paused);
        }

        [Fact]
        public void RemovingABackupAnsweredNoKeepsItAndYesRemovesIt()
        {
            AddSchedule(paused: false);
            Fake<ISchedulesManager>.Of(_schedules).Values["DeleteScheduleRecord"] = true;
            var remove = _scope.Resolve<IDriveWindowService>();
            foreach (var bus in new[] { _ui.Bus, App.EventService }.Distinct())
            {
                var handler = new RemoveBackupItemIntentHandler(_schedules, _uploads, remove, Fake<IBackupWatcherService>.Create(), _enumeration.Proxy,
                    Fake<IWorkersStateMachine>.Create(), Fake<IHealthMetricService>.Create(), Fake<IAbortMultipartUploadService>.Create());
                handler.Subscribe(bus);
                _subscriptions.Add(handler);
            }

            var stop = ScheduledItem(Open(Screen.Backup)).Menu.Items.Single(i => i.Identifier == "BackupView_StopBackup_Button");
            stop.PerformAction();
            User.Answer(Strings.clouddrive_desktop_no);
            stop.PerformAction();
            User.Answer(Strings.clouddrive_desktop_yes);

            WaitUntil(() => _enumeration.Calls.Contains(nameof(IEnumerationService.CancelScheduleEnumeration)));
            Assert.Single(_enumeration.Calls, c => c == nameof(IEnumerationService.CancelScheduleEnumeration));
        }

        [Fact]
        public void ScheduledBackupItemMenuAndDetailsPublishTheirIntents()
        {
            AddSchedule(paused: false);
            var pause = Published<PauseBackupItemIntent>();
            var remove = Published<RemoveBackupItemIntent>();
            var retry = Published<RetryErroredUploadsIntent>();
            var interval = Published<ChangeBackupIntervalOptionIntent>();
            var view = Open(Screen.Backup);

            var item = ScheduledItem(view);
            // Loading the list starts each schedule at once (the legacy list has no interval control).
            WaitUntil(() => interval.Any(i => i.Item.ScheduleId == "s1" && i.IntervalOption == IntervalOption.Immediate));
            var menu = item.Menu.Items;
            menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule).PerformAction();
            menu.Single(i => i.Title == Strings.clouddrive_desktop_login_ui_retry_button).PerformAction();
            menu.Single(i => i.Identifier == "BackupView_StopBackup_Button").PerformAction();

            WaitUntil(() => pause.Count == 1 && retry.Count == 1 && remove.Count == 1);
            Assert.Equal("s1", pause[0].Item.ScheduleId);
            Assert.Equal("s1", retry[0].ScheduleId);

            // View details shows the schedule's details; edit opens its settings (interval and all) on that item.
            var edit = Published<ShowBackupConfigurationWindowIntent>();
            menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_scheduletab_viewdetails_button).PerformAction();
            WaitUntil(() => Descendants(view).OfType<ScheduledBackupDetailsView>().Any());
            menu.Single(i => i.Identifier == "BackupView_EditUploadSettings_MenuItem").PerformAction();
            WaitUntil(() => edit.Count == 1);
            Assert.Equal(BackupConfigurationMode.Edit, edit[0].BackupConfigurationParams.BackupConfigurationMode);
            Assert.Same(pause[0].Item, edit[0].BackupConfigurationParams.BackupItem);
        }

        [Fact]
        public void OneTimeBackupItemMenuOffersCancelForQueuedItemsAndClearsAndRetries()
        {
            Fake<IManualUploadDatabase>.Of(_uploads).Values["GetGlobalStatsWithMultipart"] = new[]
            {
                new BackupTransferStatsValue { ScheduleId = "ManualUpload", ContentType = ContentType.Image, CompletedCount = 2, FailedCount = 1, QueuedCount = 3 }
            };
            _scope.Resolve<IGlobalBackupTransferState>().Refresh();
            var clear = Published<ClearCompletedUploadsIntent>();
            var retry = Published<RetryErroredUploadsIntent>();
            var view = Open(Screen.Backup);

            WaitUntil(() => Descendants(view).OfType<OneTimeBackupItemView>().Any());
            var menu = Descendants(view).OfType<OneTimeBackupItemView>().Single().Menu.Items;
            var retryItem = menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_retryfailedbuttontitle);
            var cancelItem = menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_canceluploadbuttontitle);
            WaitUntil(() => retryItem.Enabled && cancelItem.Enabled);
            menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle).PerformAction();
            retryItem.PerformAction();

            WaitUntil(() => clear.Count == 1 && retry.Count == 1);
            Assert.Equal("ManualUpload", retry[0].ScheduleId);
        }

        [Fact]
        public void DroppedFoldersAreOfferedTheChooseFolderOptionThenThePicker()
        {
            _enumeration.Values["EnumerateSearchForMediaFiles"] = true;
            var shown = Published<ShowDriveWindowIntent>();
            var view = Open(Screen.Backup);
            var pasteboard = new NSPasteboard();
            pasteboard.DeclareTypes(new[] { (string)NSPasteboard.NSFilenamesType, "public.file-url" }, null);
            pasteboard.SetPropertyListForType(NSArray.FromObjects(_ui.PicturesPath), NSPasteboard.NSFilenamesType);
            var drag = new NSDraggingInfo(pasteboard);

            Assert.Equal(NSDragOperation.Copy, view.DraggingEntered(drag));
            var option = Find<StaticDragDropOptionView>(view);
            Assert.Equal(NSDragOperation.Copy, option.DraggingEntered(drag));
            Assert.True(option.PerformDragOperation(drag));

            WaitUntil(() => Descendants(view).Any(v => v.Identifier == "CloudDrivePicker_FolderView_ListContainer"));
            Assert.Contains(shown, i => i.LaunchSource == DriveWindowLaunchSource.FromDragAndDrop && i.Screen == Screen.Backup);
            PickCloudFolder(view);

            WaitUntil(() => _enumeration.Calls.Contains(nameof(IEnumerationService.EnumerateOneTimeBackupUploadPaths)));
            var queued = _enumeration.Args[nameof(IEnumerationService.EnumerateOneTimeBackupUploadPaths)];
            Assert.Equal(new[] { _ui.PicturesPath }, (IEnumerable<string>)queued[0]);
            Assert.Equal("folder1", queued[1]);
        }

        [Theory]
        [InlineData(Screen.Restore, true)]
        [InlineData(Screen.Backup, false)]
        public void DropsAreOfferedOnlyOnTheBackupTabAndOnlyForFiles(Screen screen, bool files)
        {
            var view = Open(screen);
            var pasteboard = new NSPasteboard();
            pasteboard.DeclareTypes(files ? new[] { (string)NSPasteboard.NSFilenamesType } : new[] { "public.utf8-plain-text" }, null);

            Assert.Equal(NSDragOperation.None, view.DraggingEntered(new NSDraggingInfo(pasteboard)));
            Assert.Empty(Descendants(view).OfType<StaticDragDropOptionView>());
        }

        [Theory]
        [InlineData(0L, "calculating")]
        [InlineData(90L, "minutes 2")]
        [InlineData(5400L, "hours 2")]
        [InlineData(4 * 86400L, "days 3")]
        public void TheUploadsRowCountsWhatIsLeftAndRoundsTheTimeUp(long seconds, string time)
        {
            AddSchedule(paused: false);
            Fake<IManualUploadDatabase>.Of(_uploads).Values["GetGlobalStatsWithMultipart"] = new[]
            {
                new BackupTransferStatsValue { ScheduleId = "s1", ContentType = ContentType.Image, QueuedCount = 3, QueuedBytes = 300 }
            };
            var state = _scope.Resolve<IGlobalBackupTransferState>();
            state.Refresh();
            using var uploads = _scope.Resolve<UploadsViewModel>();

            state.TotalUploadSecondsLeft = seconds;

            var parts = time.Split(' ');
            var expected = parts[0] switch
            {
                "calculating" => Strings.clouddrive_desktop_calculating_time_remaining_message,
                "minutes" => string.Format(Strings.clouddrive_desktop_minutes_remaining_message, parts[1]),
                "hours" => string.Format(Strings.clouddrive_desktop_hours_remaining_message, parts[1]),
                _ => string.Format(Strings.clouddrive_desktop_days_remaining_message, parts[1]),
            };
            WaitUntil(() => uploads.TimeRemainingText == expected);
            Assert.False(uploads.IsHidden);
            Assert.Equal(string.Format(Strings.clouddrive_desktop_uploading_item_plural_message, 3), uploads.UploadingText);
        }

        /// <summary>The cloud holds one folder: the picker lists and selects it (the user may click it) and its select button is pressed.</summary>
        private static void PickCloudFolder(NSView view, bool click = false)
        {
            WaitUntil(() => Descendants(view).OfType<NSTableView>().Any(t => t.Identifier == "_foldersTableView" && t.SelectedRow == 0));
            var folders = Find<NSTableView>(view, "_foldersTableView");
            Assert.Equal("Folder 1", ((FolderListTableCell)folders.GetView(0, 0, true)).FolderName);
            if (click)
            {
                folders.PerformClickOnRow(0);
                WaitUntil(() => folders.SelectedRow == 0);
            }

            Find<NSButton>(view, "CloudDrivePicker_Select_Button").PerformClick(null);
        }

        [Fact]
        public void RestoreDownloadsTheChosenCloudFolderToTheChosenLocalFolder()
        {
            var view = Open(Screen.Restore);

            Find<NSButton>(view, "DownloadView_EmptyStateFolders_Button").PerformClick(null);
            // The select button asks for the download folder in a panel at once.
            var picked = Task.Run(() => PickCloudFolder(view, click: true));
            User.Answer(1, _ui.PicturesPath);
            picked.Wait();

            WaitUntil(() => _downloads.Started.Count == 1);
            var (nodes, localPath) = _downloads.Started.Single();
            Assert.Equal(new[] { "folder1" }, nodes);
            Assert.Equal(_ui.PicturesPath, localPath);
        }

        private readonly Recorder<IEnumerationService> _enumeration = Recorder<IEnumerationService>.New();

        /// <summary>A fake that also records the methods called and their last arguments.</summary>
        public class Recorder<T> : Fake<T> where T : class
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Calls = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public readonly System.Collections.Concurrent.ConcurrentDictionary<string, object[]> Args = new System.Collections.Concurrent.ConcurrentDictionary<string, object[]>();
            public T Proxy => (T)(object)this;

            public static Recorder<T> New() => (Recorder<T>)(object)System.Reflection.DispatchProxy.Create<T, Recorder<T>>();

            protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
            {
                Args[method.Name] = args;
                Calls.Enqueue(method.Name);
                return base.Invoke(method, args);
            }
        }

        [Fact]
        public void AlbumSearchShowsTheMatchingAlbumsAndSaysWhenNoneMatch()
        {
            // The cloud answers once the picker is shown: on the Mac its update waits for the main
            // thread, which is showing it; here a quicker answer would find it not yet in the window.
            var answer = new TaskCompletionSource<IEnumerable<AlbumMetadata>>(TaskCreationOptions.RunContinuationsAsynchronously);
            Fake<INodeService>.Of(_ui.Container.Resolve<INodeService>()).Values["GetAllAlbumMetadata"] = answer.Task;
            var view = Open(Screen.Restore);
            Find<NSButton>(view, "DownloadView_EmptyStateAlbums_Button").PerformClick(null);
            answer.SetResult(new[]
            {
                new AlbumMetadata("a1", "Beach", 3, Array.Empty<Amazon.CloudDrive.Services.Photos.Cover>(), DateTimeOffset.Now),
                new AlbumMetadata("a2", "Mountains", 5, Array.Empty<Amazon.CloudDrive.Services.Photos.Cover>(), DateTimeOffset.Now)
            });
            var albums = Descendants(view).OfType<AlbumCollectionView>().Single();
            nint Shown() => albums.Hidden ? 0 : ((NSCollectionViewDataSource)albums.DataSource).GetNumberofItems(albums, 0);
            WaitUntil(() => Shown() == 2);
            var text = Find<NSTextField>(view, "SearchBar_TextField");
            var search = Find<NSButton>(view, "SearchConfirm_Button");

            text.StringValue = "bea";
            search.PerformClick(null);
            WaitUntil(() => Shown() == 1);

            search.PerformClick(null); // clear
            text.StringValue = "zzz";
            search.PerformClick(null);
            WaitUntil(() => Shown() == 0);
            Assert.Contains(Descendants(view).OfType<NSTextField>(), f => f.StringValue == string.Format(Strings.clouddrive_desktop_restore_noalbumsfromsearch, "zzz"));
        }

        /// <summary>Records the downloads started.</summary>
        private sealed class DownloadRecorder : IManualDownloadService
        {
            public readonly List<(string[], string)> Started = new List<(string[], string)>();
            public Task DownloadNodes(string[] nodeIds, string localPath)
            {
                lock (Started) { Started.Add((nodeIds, localPath)); }
                return Task.CompletedTask;
            }
            public Task DownloadNonMediaNodes(string[] nodeIds, string localPath) => DownloadNodes(nodeIds, localPath);
            public void RetryErrored() { }
            public bool IsEnumerating => false;
            public bool Cancel() => false;
        }

        [Fact]
        public void SyncUsersGetTheSyncTabAndTheMigrationBannerThatStartsTheMigration()
        {
            _ui.CustomerSettings.AppMode = AppMode.Sync;
            Fake<IAppStatus>.Of(_ui.Container.Resolve<IAppStatus>()).Values["IsSyncEnabled"] = true;
            var started = Published<SyncToBackupMigrationIntent>();
            var view = Open(Screen.Backup);
            var tabs = Find<NSTabView>(view, "MainView");

            WaitUntil(() => Descendants(view).OfType<SyncToBackupMigrationBannerView>().Any());
            Find<NSButton>(view, "MainViewSyncToBackupMigrationBanner_OpenDialog_CTA").PerformClick(null);
            WaitUntil(() => started.Count == 1);

            Find<NSButton>(view, "SyncItem").PerformClick(null);
            // tabs: restore, sync, backup
            WaitUntil(() => tabs.Selected == tabs.Items[1]);
        }
    }
}
