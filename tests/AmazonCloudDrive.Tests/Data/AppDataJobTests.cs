using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews;
using Amazon.CloudDrive.UI.Intents;
using AmazonCloudDrive.Tests.Cloud;
using AmazonCloudDrive.Tests.Sync;
using AmazonCloudDrive.Tests.UI;
using AppKit;
using Autofac;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    // The data jobs from the drive window and the start, through the app's own container signed in
    // against the local server, its event handlers started as the start starts them.
    [Collection(AppContainer.Collection)]
    public class AppDataJobTests
    {
        private readonly LocalServerFixture _server;

        public AppDataJobTests(LocalServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Signs in and starts the event handlers through the workers' state machine, which returns
        /// true once they run. The caller must stop them again, as the finally block below does.
        /// </summary>
        private async Task<EventHandlerWorker> StartAsync()
        {
            await AppContainer.SignInAsync(_server);
            // Through the workers' machine, as the start runs them: it knows whether they run.
            var handlers = AppContainer.Resolve<EventHandlerWorker>();
            Assert.True(await AppContainer.Resolve<IWorkersStateMachine>().AddAndStart<EventHandlerWorker>());
            return handlers;
        }

        /// <summary>Opens the drive window afresh, so it lists what the test saved.</summary>
        private static DriveMainView OpenDriveWindow()
        {
            // Closing first keeps a window left by another test from satisfying the wait. Only
            // windows that appear after the snapshot count, and the newest one wins.
            var service = AppContainer.Resolve<IDriveWindowService>();
            service.Close();
            var before = NSApplication.SharedApplication.Windows.ToList();
            App.EventService.Publish(new ShowDriveWindowIntent(Screen.Backup, DriveWindowLaunchSource.FromNavMenu));
            DriveMainView view = null;
            WaitUntil(() => service.IsOpen && (view = NSApplication.SharedApplication.Windows.Except(before).Select(w => w.ContentViewController).OfType<DriveMainViewController>().LastOrDefault()?.View) != null);
            return view;
        }

        [Fact]
        public async Task OneTimeBackupDetailsOpenWithItsErrors()
        {
            var handlers = await StartAsync();
            var uploads = AppContainer.Resolve<IManualUploadDatabase>();
            // The file need not exist on disk: only the saved record is shown. The unique name
            // keeps it apart from other rows, and Errored gives the details view an error to show.
            var record = new UploadRecord { Path = Path.Combine(Path.GetTempPath(), "errored-" + Guid.NewGuid().ToString("N") + ".jpg"), Size = 1000, Status = TransferStatus.Errored, TargetType = TargetType.File, ScheduleId = "ManualUpload" };
            try
            {
                uploads.SaveUploadRecord(record);
                var view = OpenDriveWindow();
                OneTimeBackupItemView row = null;
                WaitUntil(() => (row = Descendants(view).OfType<OneTimeBackupItemView>().FirstOrDefault()) != null);

                // The item is matched by its localized title. Single fails if the title is missing
                // or appears twice.
                row.Menu.Items.Single(i => i.Title == Strings.clouddrive_desktop_statuswindow_scheduletab_viewdetails_button).PerformAction();

                WaitUntil(() => Descendants(view).OfType<OneTimeBackupDetailsView>().Any(d => Descendants(d).OfType<ErrorBannerView>().Any()));
            }
            finally
            {
                // Undo in reverse order of setup, so the shared container is left signed in, with
                // no window and no extra record.
                AppContainer.Resolve<IDriveWindowService>().Close();
                await AppContainer.Resolve<IWorkersStateMachine>().Stop<EventHandlerWorker>();
                uploads.DeleteUploadRecord(record);
            }
        }

        [Fact]
        public async Task WithSyncOffTheSyncDatabaseIsDeletedAtStartAndTheListReupdateAndSignOutGoOn()
        {
            await AppContainer.SignInAsync(_server);
            var syncDb = AppContainer.Resolve<IFilesSyncDatabase>();
            var uploads = AppContainer.Resolve<IManualUploadDatabase>();
            // The task deletes the sync database only with sync off, so the test refuses to run in
            // sync mode.
            Assert.False(AppContainer.Resolve<ICustomerSettings>().AppMode.HasFlag(AppMode.Sync));
            await AppContainer.Resolve<MigrationTasks.DeleteSyncDatabaseTask>().Run(StartupContext.Parse(new string[0]));
            // Left open, empty: it is written and read again.
            Assert.Null(syncDb.LastRemainingFilesReported);
            var reported = DateTimeOffset.Now;
            syncDb.LastRemainingFilesReported = reported;
            Assert.Equal(reported, syncDb.LastRemainingFilesReported);

            // The drive window's sync list reads it once cold boot is over.
            AppContainer.Resolve<IColdBootStatus>().StartObservingColdBoot();
            var list = AppContainer.Resolve<SyncItemsViewModel>();
            var loads = 0;
            // Counts finished loads, that is, TransferItemsLoading turning false. Interlocked
            // covers the event being raised on another thread.
            list.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(list.TransferItemsLoading) && !list.TransferItemsLoading) Interlocked.Increment(ref loads); };
            WaitUntil(() => AppContainer.Resolve<IColdBootStatus>().ColdBootState == ColdBootState.Complete);
            // Changing the filter starts a load. It is set only after cold boot completes, and the
            // wait below then sees at least one load finish.
            list.SelectedFilter = TransferItemFilter.Failed;
            WaitUntil(() => loads > 0);
            Assert.Empty(list.TransferItems);

            // A backed-up file the cloud lists for reupdate is queued again (the sync database is asked too).
            var node = await CloudJobTests.UploadAsync(AppContainer.Resolve<ICloudDriveService>(), "reupdate-" + Guid.NewGuid().ToString("N") + ".jpg", new byte[] { 1, 2, 3 });
            var record = new UploadRecord { Path = Path.Combine(Path.GetTempPath(), node.Name), Size = 3, Status = TransferStatus.Completed, TargetType = TargetType.File, ScheduleId = "ManualUpload", NodeId = node.NodeId };
            uploads.SaveUploadRecord(record);
            // The local server answers the reupdate list from this file: one FILE node, count 1.
            File.WriteAllText(Path.Combine(_server.DataDir, "cloud", "reupdateList.json"), "{\"data\":[{\"id\":\"" + node.NodeId + "\",\"type\":\"FILE\"}],\"count\":1}");
            await AppContainer.Resolve<ReupdateBackupsTask>().Run(StartupContext.Parse(new string[0]));
            // Queued again (an uploader running meanwhile may take it on at once).
            WaitUntil(() => uploads.GetAll().Single(r => r.Path == record.Path).Status != TransferStatus.Completed);

            // Sign out wipes the tokens, the databases, the settings and the thumbnails, then restarts signed out.
            var restart = Recorder<IAppRestart>.Create();
            Directory.CreateDirectory(Constants.ThumbnailPath);
            var settings = Path.Combine(Constants.LocalStoragePath, AppContainer.Resolve<ICustomerInfo>().GetCustomerDatabaseFileName("settings.json"));
            Assert.True(File.Exists(settings));
            // A child scope puts the recorder in place of IAppRestart, so sign-out records its
            // restart instead of performing it. The cast through object compiles whatever the
            // recorder's static type is; at run time it must implement IAppRestart.
            using (var scope = AppContainer.Resolve<ILifetimeScope>().BeginLifetimeScope(b => b.RegisterInstance((IAppRestart)(object)restart)))
            {
                await scope.Resolve<ICustomerSignOut>().SignOut();
            }

            var tokens = AppContainer.Resolve<ITokenProvider>();
            Assert.False(tokens.GetRefreshToken().HasValue);
            Assert.Empty(uploads.GetAll());
            Assert.False(File.Exists(settings));
            Assert.False(Directory.Exists(Constants.ThumbnailPath));
            // Exactly one restart, whose only argument array is {"--signout"}.
            Assert.Equal(new[] { "--signout" }, (string[])Assert.Single(restart.Arguments)[0]);
            // Later tests in the same container expect to be signed in.
            await SignInAgainAsync(tokens);
        }

        [Fact]
        public async Task RefreshAllRunsWhileWorkersAreAddedAsAtStart()
        {
            await AppContainer.SignInAsync(_server);
            var wsm = AppContainer.Resolve<IWorkersStateMachine>();
            Assert.True(await wsm.AddAndStart<BackupUploaderWorker>());
            var adding = Task.Run(async () =>
            {
                // Fifty add-and-stop rounds of one worker race the refresh loop below.
                for (var i = 0; i < 50; i++)
                {
                    await wsm.AddAndStart<ManualDownloaderWorker>();
                    await wsm.Stop<ManualDownloaderWorker>();
                }
            });

            var refreshed = new List<bool>();
            while (!adding.IsCompleted)
            {
                // Refreshes keep going for as long as workers are being added and stopped. Every
                // one must report success.
                refreshed.Add(await wsm.RefreshAll());
            }

            await adding;
            await wsm.Stop<BackupUploaderWorker>();
            Assert.All(refreshed, Assert.True);
        }

        /// <summary>The other tests of the app's container go on signed in.</summary>
        private async Task SignInAgainAsync(ITokenProvider tokens)
        {
            using var client = new HttpClient();
            // A password grant against the local server. The hour's expiry is set here, not read
            // from the reply.
            using var response = await client.PostAsync(_server.BaseUrl + "/auth/token",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "customer@example.com" }));
            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            tokens.StoreTokens(new AmazonAccessToken(json.RootElement.GetProperty("access_token").GetString(), DateTimeOffset.Now.AddHours(1)),
                new AmazonRefreshToken(json.RootElement.GetProperty("refresh_token").GetString()));
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            // Polls every 20 ms for up to 40 s. The condition runs once more for the assertion, so
            // the failure reflects the final state. Conditions run many times, so any variable
            // they assign ends up holding the last value.
            var deadline = DateTime.UtcNow.AddSeconds(40);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                System.Threading.Thread.Sleep(20);
            }

            Assert.True(condition());
        }

        /// <summary>
        /// Depth first, each subview before its own descendants; the root itself is left out.
        /// </summary>
        private static IEnumerable<NSView> Descendants(NSView view) => view.Subviews.SelectMany(v => Descendants(v).Prepend(v));
    }
}
