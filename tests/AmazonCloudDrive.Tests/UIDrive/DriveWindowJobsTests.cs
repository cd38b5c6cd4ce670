using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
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
                b.RegisterInstance(_downloads).As<IManualDownloadService>();
                // The cloud holds one folder, and the user picks the Pictures folder in any folder dialog.
                var root = new PathNode(new Node { NodeId = "folder1", Name = "Folder 1", Kind = "FOLDER" }, 0);
                // (the restore tab takes its picker from the app's locator, on the fixture's container)
                var nodes = ui.Container.Resolve<INodeService>();
                Fake<INodeService>.Of(nodes).Values["GetRootBranch"] = Task.FromResult(new NodeBranch { Current = root, Children = new List<PathNode>() });
                b.RegisterInstance(nodes);
                b.RegisterInstance(_enumeration.Proxy);
                b.RegisterInstance(Fake<IDialogService>.Create(f => f.Values["ShowFolderSelectionDialog"] = (IReadOnlyCollection<string>)new[] { ui.PicturesPath }));
                b.RegisterType<TickTockTimer>().AsSelf().SingleInstance();
                b.RegisterType<GlobalBackupTransferState>().As<IGlobalBackupTransferState>().SingleInstance();
                b.RegisterType<DriveWindowViewModel>().ExternallyOwned();
                b.RegisterType<DriveWindowService>().As<IDriveWindowService>().As<IDriveWindowController>().As<ICloudNodeProvider>().SingleInstance();
            });
        }

        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public void Dispose()
        {
            _subscriptions.ForEach(s => s.Dispose());
            _scope.Resolve<IDriveWindowService>().Close();
            _scope.Dispose();
        }

        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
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
            _subscriptions.Add(_ui.Bus.OfType<T>().Subscribe(e => { lock (seen) { seen.Add(e); } }));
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
        public void BackupTabAddAsksForANewScheduledBackup()
        {
            var asked = Published<ShowBackupConfigurationWindowIntent>();
            var view = Open(Screen.Backup);

            Find<NSButton>(view, "BackupView_AddBackup_Button").PerformClick(null);

            WaitUntil(() => asked.Count == 1);
            var param = asked[0].BackupConfigurationParams;
            Assert.Equal(BackupConfigurationMode.Create, param.BackupConfigurationMode);
            Assert.True(param.CanChangeSource && param.CanChangeDestination);
        }

        [Fact]
        public void ScheduledBackupItemMenuPublishesItsIntents()
        {
            var record = new ScheduleRecord { ScheduleId = "s1", LocalPath = _ui.PicturesPath, Interval = "* 0/5 * * * * *" };
            var schedules = Fake<ISchedulesManager>.Of(_schedules);
            schedules.Values["ListSchedules"] = new IScheduleRecord[] { record };
            schedules.Values["GetScheduleRecordById"] = record;
            Fake<IManualUploadDatabase>.Of(_uploads).Values["GetGlobalStatsWithMultipart"] = Array.Empty<BackupTransferStatsValue>();
            _scope.Resolve<IGlobalBackupTransferState>().Refresh();
            var pause = Published<PauseBackupItemIntent>();
            var remove = Published<RemoveBackupItemIntent>();
            var retry = Published<RetryErroredUploadsIntent>();
            var view = Open(Screen.Backup);

            var table = Find<NSTableView>(view, "BackupView_ScheduledBackupsList_Table");
            WaitUntil(() => table.RowCount == 1);
            var item = (ScheduledBackupItemView)table.GetView(0, 0, true);
            var menu = item.Menu.Items;
            menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule).PerformAction();
            menu.Single(i => i.Title == Strings.clouddrive_desktop_login_ui_retry_button).PerformAction();
            menu.Single(i => i.Identifier == "BackupView_StopBackup_Button").PerformAction();

            WaitUntil(() => pause.Count == 1 && retry.Count == 1 && remove.Count == 1);
            Assert.Equal("s1", pause[0].Item.ScheduleId);
            Assert.Equal("s1", retry[0].ScheduleId);
        }

        [Fact]
        public void OneTimeBackupItemMenuClearsAndRetriesWhatItCounts()
        {
            Fake<IManualUploadDatabase>.Of(_uploads).Values["GetGlobalStatsWithMultipart"] = new[]
            {
                new BackupTransferStatsValue { ScheduleId = "ManualUpload", ContentType = ContentType.Image, CompletedCount = 2, FailedCount = 1 }
            };
            _scope.Resolve<IGlobalBackupTransferState>().Refresh();
            var clear = Published<ClearCompletedUploadsIntent>();
            var retry = Published<RetryErroredUploadsIntent>();
            var view = Open(Screen.Backup);

            WaitUntil(() => Descendants(view).OfType<OneTimeBackupItemView>().Any());
            var menu = Descendants(view).OfType<OneTimeBackupItemView>().Single().Menu.Items;
            var retryItem = menu.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_retryfailedbuttontitle);
            WaitUntil(() => retryItem.Enabled);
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

        /// <summary>The cloud holds one folder: the picker selects it and its select button is pressed.</summary>
        private static void PickCloudFolder(NSView view)
        {
            WaitUntil(() => Descendants(view).OfType<NSTableView>().Any(t => t.Identifier == "_foldersTableView" && t.SelectedRow == 0));
            Find<NSButton>(view, "CloudDrivePicker_Select_Button").PerformClick(null);
        }

        [Fact]
        public void RestoreDownloadsTheChosenCloudFolderToTheChosenLocalFolder()
        {
            var view = Open(Screen.Restore);

            Find<NSButton>(view, "DownloadView_EmptyStateFolders_Button").PerformClick(null);
            PickCloudFolder(view);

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
        public void MigrationBannerShowsForSyncUsersAndStartsTheMigration()
        {
            _ui.CustomerSettings.AppMode = AppMode.Sync;
            var started = Published<SyncToBackupMigrationIntent>();
            var view = Open(Screen.Backup);

            WaitUntil(() => Descendants(view).OfType<SyncToBackupMigrationBannerView>().Any());
            Find<NSButton>(view, "MainViewSyncToBackupMigrationBanner_OpenDialog_CTA").PerformClick(null);

            WaitUntil(() => started.Count == 1);
        }
    }
}
