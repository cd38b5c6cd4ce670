/*
 * Drives the activity, backup error and campaign windows of the container shared by the test
 * collection. Each test seeds uploads, settings or a page, then opens a window by publishing an
 * intent or calling its service. It finds the window's views among the application's windows and
 * works them on the main thread through AppUi. WaitUntil polls throughout because windows open and
 * lists reload asynchronously. Views are reached by identifier, type, localized title or
 * reflection into the window services' nonpublic fields, and each test ends by closing its window
 * or waiting for it to close.
 */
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
using AmazonCloudDrive.Tests.Cloud;
using System.Text.Json.Nodes;
using AppKit;
using Foundation;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The activity, backup error and campaign windows of the app's own container, opened as the
    /// app opens them (the uploads in its upload database, the local server as the web).
    /// </summary>
    [Collection(AppContainer.Collection)]
    public class AppWindowJobsTests
    {
        /// <summary>
        /// Kept for the campaign test, which writes its page into the server's data folder.
        /// </summary>
        private readonly LocalServerFixture _server;

        public AppWindowJobsTests(LocalServerFixture server)
        {
            _server = server;
            // Signs in and starts the event handler worker before every test, blocking because an
            // xUnit constructor cannot await.
            AppUi.StartAsync(server).GetAwaiter().GetResult();
        }

        private static T Resolve<T>() => AppContainer.Resolve<T>();

        /// <summary>
        /// Polls every 10 ms for up to 5 seconds, then asserts with one more call, so a condition
        /// met right at the deadline still passes.
        /// </summary>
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

        /// <summary>
        /// Each path gets an 8-character random prefix under HOME so records of different tests do
        /// not share a path; without a schedule the record belongs to the one-time backup.
        /// </summary>
        private static string Queue(string name, TransferStatus status, string scheduleId = OneTimeBackupItemsViewModel.OneTimeScheduleId)
        {
            var path = Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), Guid.NewGuid().ToString("N")[..8] + "-" + name);
            Resolve<IManualUploadDatabase>().SaveUploadRecord(new UploadRecord { Path = path, Size = 1000, Status = status, TargetType = TargetType.File, ScheduleId = scheduleId });
            return path;
        }

        [Fact]
        public void ActivityWindowShowsTheQueuedUploadsAndItsWaitingHeaderShowsTheWaitingList()
        {
            // A waiting upload, so the waiting list has a row to show.
            Queue("b.jpg", TransferStatus.Waiting);
            var bus = Resolve<IEventService>();

            bus.Publish(new ShowActivityWindowIntent());

            WaitUntil(() => Resolve<IActivityWindowService>().IsOpen);
            ActivityWindowViewController controller = null;
            // The last matching window is taken, since windows from earlier tests may still be
            // listed.
            WaitUntil(() => (controller = NSApplication.SharedApplication.Windows.Select(w => w.ContentViewController).OfType<ActivityWindowViewController>().LastOrDefault()) != null);
            var stack = Descendants(controller.View).OfType<NSStackView>().Single(s => s.Identifier == "_activityStackView");
            // The stack holds header, table, header, table in that order; at first only the
            // processing table is in the stack's subviews.
            var (processing, processingTable, waiting, waitingTable) = ((ActivityToggleButtonView)stack.Views[0], stack.Views[1], (ActivityToggleButtonView)stack.Views[2], stack.Views[3]);
            Assert.Contains(processingTable, stack.Subviews);
            Assert.DoesNotContain(waitingTable, stack.Subviews);

            // MouseUp on the waiting header swaps which table is shown, run on the main thread as
            // a click would be.
            AppUi.OnMain(() => waiting.MouseUp(new NSEvent()));

            WaitUntil(() => stack.Subviews.Contains(waitingTable));
            Assert.DoesNotContain(processingTable, stack.Subviews);
            NSFont Font(ActivityToggleButtonView header) => Descendants(header).OfType<NSTextField>().Single(f => f.Identifier == "_headerTextView").Font;
            // The selected header is bold and the other plain, both at 12 points, compared by font
            // name.
            Assert.Equal((NSFont.BoldSystemFontOfSize(12).FontName, NSFont.SystemFontOfSize(12).FontName), (Font(waiting).FontName, Font(processing).FontName));
            AppUi.OnMain(() => Resolve<IActivityWindowService>().Close());
        }

        [Fact]
        public void AnUploadGoingFromProcessingToCompletingStaysOneRowOfTheProcessingList()
        {
            var path = Queue("c.jpg", TransferStatus.Processing);
            var db = Resolve<IManualUploadDatabase>();
            var record = db.GetAll().Single(r => r.Path == path);
            // The view model is read by reflection from the window service's nonpublic ViewModel
            // field.
            var field = typeof(Amazon.CloudDrive.UI.WindowServiceCore<ActivityViewModel>).GetField("ViewModel", BindingFlags.NonPublic | BindingFlags.Instance);
            ActivityViewModel model = null;

            Resolve<IEventService>().Publish(new ShowActivityWindowIntent());
            // Waits until the model exists and lists the record, so the status change happens
            // while the row is shown.
            WaitUntil(() => (model = field.GetValue(Resolve<IActivityWindowService>()) as ActivityViewModel) != null && model.ProcessingItems.ToArray().Any(i => i.Id == record.Id));
            // Moving to Completing must update the same row instead of adding a second one.
            db.UpdateStatus(record, TransferStatus.Completing, DateTimeOffset.UtcNow, TransferError.None, RetryReason.ResumableCompleting);

            WaitUntil(() => model.ProcessingItems.ToArray().Any(i => i.Id == record.Id && i.Status == TransferStatus.Completing));
            // Single fails if the status change left two rows with the record's Id.
            Assert.Single(model.ProcessingItems.ToArray(), i => i.Id == record.Id);
            AppUi.OnMain(() => Resolve<IActivityWindowService>().Close());
        }

        [Fact]
        public void BackupErrorWindowListsTheFailedUploadAndRetryAllQueuesItAgain()
        {
            // A schedule ID of its own keeps other tests' errored uploads out of this window's
            // list.
            var schedule = "errors-" + Guid.NewGuid().ToString("N");
            var failed = Queue("x.jpg", TransferStatus.Errored, schedule);

            Resolve<IEventService>().Publish(new ShowBackupErrorWindowIntent(schedule));

            WaitUntil(() => Resolve<IBackupErrorWindowService>().IsOpen);
            NSWindow window = null;
            WaitUntil(() => (window = NSApplication.SharedApplication.Windows.LastOrDefault(w => w.ContentViewController is ErrorViewController)) != null);
            var table = Descendants(window.ContentView).OfType<NSTableView>().Single();
            ErrorWindowIconLabelTableCell row = null;
            // With makeIfNecessary true, GetView builds the first row's cell; it stays null until
            // the table has a row.
            WaitUntil(() => (row = table.GetView(0, 0, true) as ErrorWindowIconLabelTableCell) != null);
            Assert.Equal(Path.GetFileName(failed), row.TextValue);

            // The button is found by its localized title and clicked on the main thread.
            AppUi.OnMain(() => Descendants(window.ContentView).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_retryall).PerformClick(null));

            // The list reloads once the retry is done.
            WaitUntil(() => table.GetView(0, 0, true) == null);
            // Retry all moved the upload record out of the errored status.
            Assert.NotEqual(TransferStatus.Errored, Resolve<IManualUploadDatabase>().GetAll().Single(r => r.Path == failed).Status);
            AppUi.OnMain(() => Resolve<IBackupErrorWindowService>().Close());
        }

        [Fact]
        public void TwoBackupErrorWindowsClosedInTurnLeaveNoneOpen()
        {
            var service = Resolve<IBackupErrorWindowService>();
            // Two distinct schedules give two error windows from one service.
            foreach (var schedule in new[] { "errors-" + Guid.NewGuid().ToString("N"), "errors-" + Guid.NewGuid().ToString("N") })
            {
                AppUi.OnMain(() => service.Show(schedule));
            }

            NSWindow[] windows = null;
            // Only visible error windows count, since closed ones may still be listed.
            WaitUntil(() => (windows = NSApplication.SharedApplication.Windows.Where(w => w.IsVisible && w.ContentViewController is ErrorViewController).ToArray()).Length == 2);
            foreach (var window in windows)
            {
                // Each window closes on the main thread, and the service must report none open
                // only once both have closed.
                AppUi.OnMain(() => window.Close());
            }

            WaitUntil(() => !service.IsOpen);
        }

        [Fact]
        public void AppMenuCloseWindowClosesTheBackupErrorWindows()
        {
            var service = Resolve<IBackupErrorWindowService>();
            AppUi.OnMain(() => service.Show(OneTimeBackupItemsViewModel.OneTimeScheduleId));
            WaitUntil(() => service.IsOpen);
            var window = NSApplication.SharedApplication.Windows.Last(w => w.ContentViewController is ErrorViewController);
            var close = AppUi.OnMain(() =>
            {
                // The menu bar is built here if the app has not built it yet, so the app menu
                // exists to search.
                var menu = Resolve<MenuBarController>();
                if (menu.AppMenu == null)
                {
                    menu.Initialize();
                }

                // Item 0 of the main menu is the app menu, where Close Window is found by its
                // localized title.
                return NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.Items.Single(i => i.Title == Strings.clouddrive_desktop_menu_closewindow);
            });

            // PerformAction runs the item's action as choosing it from the menu would.
            AppUi.OnMain(() => close.PerformAction());

            WaitUntil(() => !service.IsOpen);
            Assert.False(window.IsVisible);
        }

        [Fact]
        public async Task CampaignWindowLoadsTheCampaignPageAndClosesWhenThePageSaysSo()
        {
            // The page is written into the local server's data folder under the campaign host's
            // name, so the URL below loads it.
            var page = Path.Combine(_server.DataDir, "docs", "campaign.example", "spring.html");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            File.WriteAllText(page, "<html><title>Spring</title></html>");
            var service = Resolve<ICampaignWindowService>();

            // The returned task completes when the campaign ends, and its result must be true.
            var done = service.ShowAsync("https://campaign.example/spring.html");

            WaitUntil(() => service.IsOpen);
            var view = NSApplication.SharedApplication.Windows.Select(w => w.ContentView).OfType<CampaignView>().Last();
            NSObject client = null;
            // The page's PhotosClient object appears in its script object once the page has
            // loaded, so the test polls for it.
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
            // The remote settings the app keeps in its file: a campaign page has one second to load.
            var file = Path.Combine(Resolve<IAppInfo>().LocalStoragePath, "app-settings.json");
            // Settings already in the file are kept; only the timeout key is added, and the
            // finally block removes it again.
            var json = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
            json["CampaignWindowTimeoutInSeconds"] = 1;
            File.WriteAllText(file, json.ToJsonString());
            // The app reads the file itself, so the test waits until the setting reads 1.
            WaitUntil(() => Resolve<IAppSettings>().CampaignWindowTimeoutInSeconds == 1);
            try
            {
                var service = Resolve<ICampaignWindowService>();

                // missing.html was never written to the server's data folder, so the page does not
                // load and the one-second timeout ends the campaign.
                var done = service.ShowAsync("https://campaign.example/missing.html");

                // The five-second wait leaves room above the one-second timeout.
                Assert.True(await done.WaitAsync(TimeSpan.FromSeconds(5)));
                WaitUntil(() => !service.IsOpen);
            }
            finally
            {
                json.Remove("CampaignWindowTimeoutInSeconds");
                File.WriteAllText(file, json.ToJsonString());
                // Waits until the app no longer reads 1, so later tests do not run with the
                // one-second timeout.
                WaitUntil(() => Resolve<IAppSettings>().CampaignWindowTimeoutInSeconds != 1);
            }
        }
    }
}
