using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.UI.ActivityWindow;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using Amazon.CloudDrive.UI.CampaignWindow;
using Amazon.CloudDrive.UI.Controls.TableControls.StatusTable;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.ErrorWindow;
using Amazon.CloudDrive.UI.IntentHandlers;
using Amazon.CloudDrive.UI.Intents;
using AmazonCloudDrive.Tests.Data;
using AppKit;
using Foundation;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The activity, backup error and campaign windows, opened as the app opens them from its
    /// whole container (the uploads in its real upload database, the local server as the web).
    /// </summary>
    [Collection(Name)]
    public class AppWindowJobsTests
    {
        /// <summary>They point App's statics at their containers: they run alone, with a local server of their own.</summary>
        public const string Name = "AppWindowJobs";

        private readonly LocalServerFixture _server;

        public AppWindowJobsTests(LocalServerFixture server) => _server = server;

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

        private static void Queue(DataContainer app, string name, TransferStatus status) =>
            app.Resolve<IManualUploadDatabase>().SaveUploadRecord(new UploadRecord
            {
                Path = Path.Combine(app.Folder, name), Size = 1000, Status = status, TargetType = TargetType.File,
                ScheduleId = OneTimeBackupItemsViewModel.OneTimeScheduleId
            });

        [Fact]
        public void ActivityWindowCountsTheQueuedUploadsAndItsWaitingHeaderShowsTheWaitingList()
        {
            using var app = new DataContainer();
            Queue(app, "a.jpg", TransferStatus.Processing);
            Queue(app, "b.jpg", TransferStatus.Waiting);
            Queue(app, "c.jpg", TransferStatus.Retrying);
            var bus = app.Resolve<IEventService>();
            app.Resolve<ShowActivityWindowIntentHandler>().Subscribe(bus);

            bus.Publish(new ShowActivityWindowIntent());

            WaitUntil(() => app.Resolve<IActivityWindowService>().IsOpen);
            var view = NSApplication.SharedApplication.Windows.Select(w => w.ContentViewController).OfType<ActivityWindowViewController>().Last().View;
            var stack = Descendants(view).OfType<NSStackView>().Single(s => s.Identifier == "_activityStackView");
            var (processing, processingTable, waiting, waitingTable) = ((ActivityToggleButtonView)stack.Views[0], stack.Views[1], (ActivityToggleButtonView)stack.Views[2], stack.Views[3]);
            WaitUntil(() => waiting.InfoText == string.Format(Strings.clouddrive_desktop_activitywindow_remaining_items_format, 2, new FileSize(2000).ToString()));
            Assert.Equal(string.Format(Strings.clouddrive_desktop_activitywindow_remaining_items_format, 1, new FileSize(1000).ToString()), processing.InfoText);
            Assert.Contains(processingTable, stack.Subviews);
            Assert.DoesNotContain(waitingTable, stack.Subviews);

            waiting.MouseUp(new NSEvent());

            WaitUntil(() => stack.Subviews.Contains(waitingTable));
            Assert.DoesNotContain(processingTable, stack.Subviews);
            NSFont Font(ActivityToggleButtonView header) => Descendants(header).OfType<NSTextField>().Single(f => f.Identifier == "_headerTextView").Font;
            Assert.Equal((NSFont.BoldSystemFontOfSize(12).FontName, NSFont.SystemFontOfSize(12).FontName), (Font(waiting).FontName, Font(processing).FontName));

            // An upload queued while the window is open is counted with its size.
            Queue(app, "d.jpg", TransferStatus.Waiting);
            WaitUntil(() => waiting.InfoText == string.Format(Strings.clouddrive_desktop_activitywindow_remaining_items_format, 3, new FileSize(3000).ToString()));
        }

        [Fact]
        public void BackupErrorWindowListsTheFailedUploadAndRetryAllQueuesItAgain()
        {
            using var app = new DataContainer();
            Queue(app, "x.jpg", TransferStatus.Errored);
            var bus = app.Resolve<IEventService>();
            app.Resolve<ShowBackupErrorWindowIntentHandler>().Subscribe(bus);
            app.Resolve<RetryErroredUploadsIntentHandler>().Subscribe(bus);

            bus.Publish(new ShowBackupErrorWindowIntent(OneTimeBackupItemsViewModel.OneTimeScheduleId));

            WaitUntil(() => app.Resolve<IBackupErrorWindowService>().IsOpen);
            var window = NSApplication.SharedApplication.Windows.Last(w => w.ContentViewController is ErrorViewController);
            var title = string.Format(Strings.clouddrive_desktop_errorwindow_titleformat, Strings.clouddrive_desktop_backup_onetimebackupitem_title);
            Assert.Contains(window.TitlebarAccessoryViewControllers.SelectMany(c => Descendants(c.View)).OfType<NSTextField>(), f => f.StringValue == title);
            var table = Descendants(window.ContentView).OfType<NSTableView>().Single();
            ErrorWindowIconLabelTableCell row = null;
            WaitUntil(() => (row = table.GetView(0, 0, true) as ErrorWindowIconLabelTableCell) != null);
            Assert.Equal("x.jpg", row.TextValue);

            Descendants(window.ContentView).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_retryall).PerformClick(null);

            // The list reloads once the retry is done.
            WaitUntil(() => table.GetView(0, 0, true) == null);
            Assert.Equal(TransferStatus.Waiting, app.Resolve<IManualUploadDatabase>().GetAll().Single(r => r.Path.EndsWith("x.jpg")).Status);
        }

        [Fact]
        public void AppMenuCloseWindowClosesTheBackupErrorWindows()
        {
            using var app = new DataContainer();
            var service = app.Resolve<IBackupErrorWindowService>();
            service.Show(OneTimeBackupItemsViewModel.OneTimeScheduleId);
            WaitUntil(() => service.IsOpen);
            var window = NSApplication.SharedApplication.Windows.Last(w => w.ContentViewController is ErrorViewController);
            app.Resolve<MenuBarController>().Initialize();

            NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.Items.Single(i => i.Title == Strings.clouddrive_desktop_menu_closewindow).PerformAction();

            WaitUntil(() => !service.IsOpen);
            Assert.False(window.IsVisible);
        }

        [Fact]
        public async Task CampaignWindowLoadsTheCampaignPageAndClosesWhenThePageSaysSo()
        {
            using var app = new DataContainer(_server);
            Assert.True(await app.Resolve<IServiceDetector>().CheckAvailability());
            var page = Path.Combine(_server.DataDir, "docs", "campaign.example", "spring.html");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            File.WriteAllText(page, "<html><title>Spring</title></html>");
            var service = app.Resolve<ICampaignWindowService>();

            var done = service.ShowAsync("https://campaign.example/spring.html");

            WaitUntil(() => service.IsOpen);
            var view = NSApplication.SharedApplication.Windows.Select(w => w.ContentView).OfType<CampaignView>().Last();
            NSObject client = null;
            WaitUntil(() => (client = view.WindowScriptObject.ValueForKey(new NSString("PhotosClient"))) != null);
            Assert.Equal(("https://campaign.example/spring.html", "Spring"), (view.MainFrameUrl, view.MainFrameTitle));
            // The page calls window.PhotosClient.close().
            client.GetType().GetMethods().Single(m => m.GetCustomAttribute<ExportAttribute>()?.Selector == "close").Invoke(client, null);

            Assert.True(await done.WaitAsync(TimeSpan.FromSeconds(5)));
            // Closed on the main thread.
            WaitUntil(() => !service.IsOpen);
        }

        [Fact]
        public async Task ACampaignPageThatDoesNotLoadEndsTheCampaignAfterTheTimeout()
        {
            using var app = new DataContainer(_server, "{\"CampaignWindowTimeoutInSeconds\":1}");
            Assert.True(await app.Resolve<IServiceDetector>().CheckAvailability());
            var service = app.Resolve<ICampaignWindowService>();

            var done = service.ShowAsync("https://campaign.example/missing.html");

            Assert.True(await done.WaitAsync(TimeSpan.FromSeconds(5)));
            // Ended on the page's thread, which goes on to tear the window down once let go.
            await Task.Yield();
            WaitUntil(() => !service.IsOpen);
        }
    }

    [CollectionDefinition(AppWindowJobsTests.Name, DisableParallelization = true)]
    public sealed class AppWindowJobsCollection : ICollectionFixture<LocalServerFixture>
    {
    }
}
