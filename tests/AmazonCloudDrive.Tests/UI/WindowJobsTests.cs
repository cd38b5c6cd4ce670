using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Quota;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.IntentHandlers;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using AppKit;
using Autofac;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The windows as their services open them from the container, worked through their controls.
    /// </summary>
    public class WindowJobsTests : IClassFixture<UiContainer>
    {
        private readonly UiContainer _ui;

        public WindowJobsTests(UiContainer ui) => _ui = ui;

        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
            }

            Assert.True(condition());
        }

        private static TView OpenedView<TView>() where TView : NSView =>
            NSApplication.SharedApplication.Windows.Select(w => w.ContentView).OfType<TView>().Last();

        private static IEnumerable<NSView> Descendants(NSView view) => view.Subviews.SelectMany(v => Descendants(v).Prepend(v));

        [Fact]
        public void PreferencesBandwidthLimitIsAppliedAndKept()
        {
            var c = _ui.Container;
            using var handler = new PreferencesActionIntentHandler(_ui.CustomerSettings, c.Resolve<IPreferencesWindowService>(),
                c.Resolve<IAppStartup>(), c.Resolve<IManualUploadService>(), c.Resolve<ILogger>());
            handler.Subscribe(_ui.Bus);

            c.Resolve<IPreferencesWindowService>().Show();
            var view = OpenedView<PreferencesView>();
            var bandwidth = view.TabControl.Items.OfType<BandwidthPreferencesTabView>().Single();
            Assert.True(bandwidth.UploadRateDontLimitCheck);
            Assert.False(bandwidth.UploadRateInputField.Editable);

            bandwidth.View.Subviews.OfType<NSMatrix>().First().ClickCell(1, 0);
            Assert.True(bandwidth.UploadRateInputField.Editable);
            bandwidth.UploadRateInputField.TypeText("300");
            bandwidth.UploadRateInputField.EndEditing();
            view.OkButton.PerformClick(null);

            WaitUntil(() => _ui.CustomerSettings.UploadTransferKiloBytesPerSecond == 300);
            var kept = new CustomerSettings(new SettingsDatabase(_ui.SettingsPath), c.Resolve<IAppSettings>());
            Assert.Equal(300, kept.UploadTransferKiloBytesPerSecond);
            Assert.Equal(0, kept.DownloadTransferKiloBytesPerSecond);
        }
    
        [Fact]
        public void AboutWindowShowsTheAppVersion()
        {
            var version = _ui.Container.Resolve<IAppInfo>().Version;
            Assert.Matches(@"^\d+(\.\d+)+", version);
            _ui.Container.Resolve<IAboutWindowService>().Show();

            var view = OpenedView<AboutView>();
            var text = Descendants(view).OfType<NSTextField>().Select(f => f.StringValue);
            Assert.Contains(text, t => t.Contains(version));
        }
    
        [Fact]
        public void StatusPopupListsTheTransferRowsAndTheNotifications()
        {
            _ui.Container.Resolve<IPopupNotificationCenter>().Publish(new AccountOverQuotaNotification());
            var anchor = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square).Button;
            var popup = _ui.Container.Resolve<IStatusPopupWindowService>();
            popup.ShowRelativeTo(anchor);

            Assert.True(popup.IsOpen);
            var content = NSApplication.SharedApplication.Windows.Select(w => w.ContentViewController).OfType<StatusPopupViewController>().Last().View;
            var views = Descendants(content).ToList();
            Assert.Single(views.OfType<BackupStateRowView>(), row => !row.Hidden);
            var notifications = views.OfType<NotificationsTableView>().Single();
            Assert.Equal(1, (int)notifications.RowCount);
            popup.Close();
        }
    }
}
