using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.LiteModalWindow;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.IntentHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.OnboardingWindow;
using AppKit;
using Autofac;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The onboarding window as its service opens it (the storyboard's scenes), and the
    /// sync-to-backup migration's failure dialog.
    /// </summary>
    [Collection(UiContainer.Collection)]
    public class OnboardingTests : IClassFixture<UiContainer>
    {
        private readonly UiContainer _ui;

        public OnboardingTests(UiContainer ui) => _ui = ui;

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

        [Fact]
        public async Task OnboardingWindowShowsTheSyncPageAndItsFolderChoiceCreatesTheSyncFolder()
        {
            var syncFolder = Fake<IAppSyncFolder>.Of(_ui.Container.Resolve<IAppSyncFolder>());
            syncFolder.Values["ValidateCustomer"] = true;
            syncFolder.Values["Path"] = System.IO.Path.Combine(_ui.PicturesPath, "Amazon Drive");
            Fake<IFileSystem>.Of(_ui.Container.Resolve<IFileSystem>()).Values["UserPath"] = _ui.PicturesPath;
            var viewModel = _ui.Container.Resolve<OnboardingViewModel>();
            // The app registers the window's service with the sign-in's parts.
            using var scope = _ui.Container.BeginLifetimeScope(b => b.RegisterModule((Autofac.Core.IModule)Activator.CreateInstance(typeof(MacUiModule).Assembly.GetType("Amazon.CloudDrive.Config.MacLoginAndOnboardingModule"))));
            var service = scope.Resolve<IOnboardingWindowService>();
            service.Show();
            viewModel.SyncPage.IsSyncEnabled = true;
            // The folder the user picks in the folder dialog ("Other..."), as ChooseSyncFolder takes it.
            viewModel.SyncPage.ChosenFolderPath = _ui.Folder;
            var shown = viewModel.Show(OnboardingState.SetupSync);

            NSView Control(string id) => NSApplication.SharedApplication.Windows.Where(w => w.Title == Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_title)
                .SelectMany(w => Descendants(w.ContentView)).LastOrDefault(v => v.Identifier == id);
            WaitUntil(() => Control("SyncOnboardingView_SyncFolderPopUp_Button") != null);
            Assert.Equal(viewModel.SyncPage.SyncFolderPath, Control("SyncOnboardingView_SyncFolderPopUp_Button").ToolTip);
            Assert.StartsWith(_ui.Folder, viewModel.SyncPage.SyncFolderPath);
            ((DriveButton)Control("SyncOnboardingView_StartSync_Button")).PerformClick(null);

            Assert.True(await shown.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.True(syncFolder.Values.ContainsKey("Create"));
            Assert.True(viewModel.AppMode.HasFlag(AppMode.Sync));
            service.Close();
        }

        [Fact]
        public async Task AFailedSyncToBackupMigrationShowsItsDialogInTheDriveWindow()
        {
            var driveWindow = DispatchProxy.Create<IDriveWindowService, Recorder>();
            using var handler = new SyncToBackupMigrationIntentHandler(
                Fake<IAppStatus>.Create(),
                Fake<ISyncToBackupMigrationHelper>.Create(f => f.Values["SyncToBackupMigration"] = false),
                new DialogService(),
                Fake<IHealthMetricService>.Create(),
                Fake<IBusinessMetricService>.Create(),
                Fake<IAppModeHandler>.Create(f => f.Values["IsSyncModeOn"] = true),
                driveWindow);

            var migration = Task.Run(() => handler.OnNext(new SyncToBackupMigrationIntent()));
            // The customer confirms the migration in its alert (the first button).
            User.Answer(1000);
            await migration;

            Assert.IsType<SyncToBackupMigrationLiteModalViewModel>(((Recorder)(object)driveWindow).Calls.Single(c => c.Name == nameof(IDriveWindowService.ShowLiteModalWindow)).Args[0]);
        }

        /// <summary>Records the calls made on it.</summary>
        public class Recorder : DispatchProxy
        {
            public readonly ConcurrentQueue<(string Name, object[] Args)> Calls = new ConcurrentQueue<(string, object[])>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Enqueue((method.Name, args));
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }
    }
}
