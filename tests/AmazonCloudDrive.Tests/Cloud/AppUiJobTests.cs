using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Quota;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Update;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using AmazonCloudDrive.Tests.UI;
using AppKit;
using Xunit;

namespace AmazonCloudDrive.Tests.Cloud
{
    // The app's windows and menu-bar icon worked through their controls, on the app's own container.
    [Collection(AppContainer.Collection)]
    public class AppUiJobTests
    {
        private static NSStatusBarButton _icon;
        private readonly LocalServerFixture _server;

        public AppUiJobTests(LocalServerFixture server) => _server = server;

        private async Task<NSStatusBarButton> MenuBarIcon()
        {
            // The popup's window is made on the main thread: its loop runs.
            await AppUi.StartAsync(_server);
            if (_icon == null)
            {
                var icons = AppContainer.Resolve<IAppIconService>();
                icons.Initialize();
                icons.SwitchMode(AppMode.Backup);
                _icon = NSApplication.SharedApplication.Windows.Select(w => w.ContentView).OfType<NSStatusBarButton>().Last();
            }

            return _icon;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(10); !condition() && DateTime.UtcNow < deadline;)
            {
                Thread.Sleep(20);
            }

            Assert.True(condition());
        }

        [Fact]
        public async Task TheStatusPopupOpensAgainAfterItsWindowWasClosedAndItsAvatarMenuUpdatesTheStatus()
        {
            var icon = await MenuBarIcon();
            var popup = AppContainer.Resolve<IStatusPopupWindowService>();
            icon.PerformClick(null);
            Assert.True(popup.IsOpen);
            var window = NSApplication.SharedApplication.Windows.Last(w => w.ContentViewController is StatusPopupViewController);
            var avatar = User.Views(window.ContentView).OfType<NSButton>().Single(b => b.ToolTip == Strings.clouddrive_desktop_preferences_account_title);
            var opened = new List<bool>();
            using var _ = ((MenuBarController)avatar.Menu.WeakDelegate).MenuOpen.Subscribe(o => { lock (opened) opened.Add(o); });

            avatar.PerformClick(null);
            WaitUntil(() => opened.Count == 1);
            avatar.Menu.CancelTracking();
            Assert.Equal(new[] { true, false }, opened);

            window.PerformClose(null);
            Assert.False(popup.IsOpen);
            icon.PerformClick(null);
            Assert.True(popup.IsOpen);
            popup.Close();
        }

        [Fact]
        public async Task ANearQuotaNoticeBadgesTheMenuBarIconAndTheAppRunsOn()
        {
            var icon = await MenuBarIcon();
            Assert.True(AppContainer.Resolve<ICustomerSettings>().EnableNotificationBadging);

            var center = AppContainer.Resolve<IPopupNotificationCenter>();
            center.Publish(new AccountNearQuotaNotification());

            // The badge is drawn into an image of its own, unlike the named status icons.
            WaitUntil(() => icon.Image != null && icon.Image.Name == null);
            // A notice of its type left behind would hold back the next one published.
            center.ElapseTypes(NotificationType.NearQuota);
        }

        [Fact]
        public async Task UpdateNowInThePopupInstallsTheOfferedUpdateAndAFailedInstallShowsTheFailedDialog()
        {
            var icon = await MenuBarIcon();
            // The server offers an update whose installer is no zip: it unpacks to nothing, so the install fails.
            var docs = Path.Combine(_server.DataDir, "docs");
            var offer = Path.Combine(docs, "updates.example", "update", AppContainer.Resolve<IAppInfo>().Version + ".update");
            Directory.CreateDirectory(Path.GetDirectoryName(offer));
            File.WriteAllText(offer, @"{ ""arguments"": ""--update"", ""stubInstallerUrl"": ""https://downloads.example/mac/Installer.zip"" }");
            Directory.CreateDirectory(Path.Combine(docs, "downloads.example", "mac"));
            File.WriteAllText(Path.Combine(docs, "downloads.example", "mac", "Installer.zip"), "installer bytes");
            var settings = await AppContainer.Resolve<AppUpdaterWorker>().GetS3UpdateSettings(IncompatibilityReason.None);
            File.Delete(offer);
            var center = AppContainer.Resolve<IPopupNotificationCenter>();
            center.Publish(new UpdateAvailableNotification(settings));
            try
            {
                AppUi.OnMain(() => icon.PerformClick(null));
                var popup = NSApplication.SharedApplication.Windows.Last(w => w.ContentViewController is StatusPopupViewController);
                var table = User.Views(popup.ContentView).OfType<NotificationsTableView>().Single();
                var updateNow = Enumerable.Range(0, (int)table.RowCount).SelectMany(r => User.Views(table.GetView(0, r, true)))
                    .OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_statuspopup_notification_updatenow);

                AppUi.OnMain(() => updateNow.PerformClick(null));

                var failed = User.Answer(Strings.clouddrive_desktop_cancel);
                Assert.Contains(User.Views(failed.ContentView).OfType<NSTextField>(), f => f.StringValue == Strings.clouddrive_desktop_stubupdater_notfound_title);
            }
            finally
            {
                center.ElapseTypes(NotificationType.UpdateAvailable);
                AppUi.OnMain(AppContainer.Resolve<IStatusPopupWindowService>().Close);
            }
        }

        [Fact]
        public async Task ABackupFoldersVolumeIsNamedAfterItsMount()
        {
            await AppContainer.SignInAsync(_server);

            // What a backup stores as its drive's name (drive_name).
            var details = AppContainer.Resolve<IExternalDriveService>().GetDetails(Path.GetTempPath());

            Assert.Matches(@"^[^:\n]+$", details.VolumeLabel);
        }

        [Fact]
        public async Task ThePopupsStorageLineShowsTheUsedAndTheTotalStorage()
        {
            var icon = await MenuBarIcon();
            var account = AppContainer.Resolve<IAccountInfo>();
            AppUi.OnMain(() => icon.PerformClick(null));
            try
            {
                var popup = NSApplication.SharedApplication.Windows.Last(w => w.ContentViewController is StatusPopupViewController);
                var line = User.Views(popup.ContentView).OfType<NSTextField>().Single(f => f.Identifier == "MainView_StorageUsedGB_Text");

                string Text() => AppUi.OnMain(() => line.StringValue);
                WaitUntil(() => Text().Contains(FileSize.ToString(account.UsedQuota)) && Text().Contains(FileSize.ToString(account.Quota)));
            }
            finally
            {
                AppUi.OnMain(AppContainer.Resolve<IStatusPopupWindowService>().Close);
            }
        }
    }
}
