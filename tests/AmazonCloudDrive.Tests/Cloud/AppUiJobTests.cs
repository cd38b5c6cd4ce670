using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Quota;
using Amazon.CloudDrive.UI.StatusPopup;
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
            await AppContainer.SignInAsync(_server);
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

            AppContainer.Resolve<IPopupNotificationCenter>().Publish(new AccountNearQuotaNotification());

            // The badge is drawn into an image of its own, unlike the named status icons.
            WaitUntil(() => icon.Image != null && icon.Image.Name == null);
        }
    
        [Fact]
        public async Task ABackupFoldersVolumeIsNamedAfterItsMount()
        {
            await AppContainer.SignInAsync(_server);

            // What a backup stores as its drive's name (drive_name).
            var details = AppContainer.Resolve<IExternalDriveService>().GetDetails(Path.GetTempPath());

            Assert.Matches(@"^[^:\n]+$", details.VolumeLabel);
        }
    }
}
