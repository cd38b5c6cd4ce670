/*
 * Runs the onboarding workflow that the start runs for an --enable=sync argument and works its
 * sync page on the main thread. The workflow task is started without being awaited. The test then
 * waits for the start button, sets a chosen folder, clicks start, awaits the workflow and checks
 * the folder, the app's sync folder, the Sync mode flag and the window's close. The customer's
 * AppMode is saved before and put back in finally, because the test adds Sync to shared settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.OnboardingWindow;
using AmazonCloudDrive.Tests.Cloud;
using AppKit;
using Xunit;
using static AmazonCloudDrive.Tests.UI.AppUi;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>The onboarding window as the app's start runs it when sync is being enabled.</summary>
    [Collection(AppContainer.Collection)]
    public class OnboardingTests
    {
        private readonly LocalServerFixture _server;

        public OnboardingTests(LocalServerFixture server) => _server = server;

        [Fact]
        public async Task EnablingSyncShowsTheSyncPageWhoseStartCreatesTheSyncFolder()
        {
            await StartAsync(_server);
            var settings = Resolve<ICustomerSettings>();
            var mode = settings.AppMode;
            try
            {
                var onboarding = Resolve<WorkflowManagerTask<OnboardingWorkflowManager>>().Run(StartupContext.Parse(new[] { "--enable=sync" }));
                // Searches only visible windows and takes the last match, so a control with the
                // same identifier in another listed window does not win.
                NSView Control(string id) => NSApplication.SharedApplication.Windows.Where(w => w.IsVisible)
                    .SelectMany(w => Descendants(w.ContentView)).LastOrDefault(v => v.Identifier == id);
                WaitUntil(() => Control("SyncOnboardingView_StartSync_Button") != null);
                var page = Resolve<OnboardingViewModel>().SyncPage;
                // The folder the user picks in the folder dialog ("Other..."), as ChooseSyncFolder takes it.
                OnMain(() => page.ChosenFolderPath = System.Environment.GetEnvironmentVariable("HOME"));
                // Read back from the page rather than taken as HOME, so the assertion compares the
                // path the page settled on with the popup's tooltip.
                var folder = page.SyncFolderPath;
                Assert.Equal(folder, Control("SyncOnboardingView_SyncFolderPopUp_Button").ToolTip);

                OnMain(() => ((DriveButton)Control("SyncOnboardingView_StartSync_Button")).PerformClick(null));

                // The workflow has run since before the clicks; the 10 s limit makes a stuck
                // workflow fail the test rather than hang it.
                await onboarding.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.True(Directory.Exists(folder));
                Assert.Equal(folder, Resolve<IAppSyncFolder>().Path);
                Assert.True(settings.AppMode.HasFlag(AppMode.Sync));
                WaitUntil(() => !Resolve<IOnboardingWindowService>().IsOpen);
            }
            finally
            {
                settings.AppMode = mode;
            }
        }
    }
}
