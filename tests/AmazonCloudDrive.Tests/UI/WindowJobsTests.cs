using System;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.IntentHandlers;
using Amazon.CloudDrive.UI.PreferencesWindow;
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
    }
}
