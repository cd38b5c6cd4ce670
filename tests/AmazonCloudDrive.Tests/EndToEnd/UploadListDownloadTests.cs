using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.StartupTasks;
using AppKit;
using Xunit;

namespace AmazonCloudDrive.Tests.EndToEnd
{
    // The app against the local server, through its own container and startup tasks: it signs in,
    // discovers its endpoints, uploads the file given with --upload=, the file is listed and
    // downloaded back, and the start runs all its tasks once the first-run window is closed. The app's statics and HOME are the process's: it runs alone, after the rest.
    [Collection(Collection)]
    public class UploadListDownloadTests : IClassFixture<LocalServerFixture>, IDisposable
    {
        public const string Collection = "EndToEnd";

        // A 1x1 JPEG (the one-time upload takes photos and videos only).
        private static readonly byte[] Photo = Convert.FromBase64String("/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=");

        [Fact]
        public async Task StartWithUploadFlagSignsInUploadsTheFileListsAndDownloadsItAndRunsEveryStartupTask()
        {
            var home = Directory.CreateTempSubdirectory("clouddrive-home").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            var photo = Path.Combine(home, "photo.jpg");
            File.WriteAllBytes(photo, Photo);
            // The uploader looks at its queue every second instead of every 15 (an app setting).
            var storage = Directory.CreateDirectory(Path.Combine(home, "Library", "Application Support", "CloudDrive")).FullName;
            File.WriteAllText(Path.Combine(storage, "app-settings.json"), "{\"ManualUploadPollIntervalInSeconds\": 1}");

            // App keeps what it resolved from the last container (other tests give it theirs).
            foreach (var field in typeof(App).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name.StartsWith("_") && f.FieldType.IsInterface))
            {
                field.SetValue(null, null);
            }

            var args = StartupContext.Parse(new[] { "--upload=" + photo });
            App.BootstrapStartup(args);
            App.BootstrapDependencyInjection();
            App.BootstrapDirectories();
            App.BootstrapLogger();
            var start = StartupTaskManager.Run(args);

            // Signed in once the customer and their settings are registered (CustomerAutofacRegistrationTask).
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (Locator.Current.GetService<ICustomerSettings>() == null && DateTime.UtcNow < deadline)
            {
                await Task.Delay(100);
            }

            var cloud = Locator.Current.GetService<ICloudDriveService>();
            var endpoints = await Locator.Current.GetService<IEndpointsProvider>().GetCachedEndpoints();
            Assert.True(endpoints.IsSuccessStatusCode);
            Assert.StartsWith("https://", endpoints.Data.contentUrl);

            var root = await Locator.Current.GetService<ICloudDriveStorageService>().GetRootFolder();
            var listed = default(Amazon.CloudDrive.Services.CloudDrive.Model.Node);
            while (listed == null && DateTime.UtcNow < deadline)
            {
                await Task.Delay(500);
                listed = (await cloud.ListChildren(root.NodeId)).Data?.Data?.FirstOrDefault(n => n.Name == "photo.jpg");
            }

            Assert.NotNull(listed);
            var download = await cloud.DownloadFile(listed.NodeId);
            using var copy = new MemoryStream();
            await download.Data.CopyToAsync(copy);
            Assert.Equal(Photo, copy.ToArray());
            Assert.True(File.Exists(Path.Combine(home, "Library", "Logs", "CloudDrive", "AmazonCloudDrive.log")));

            // The first-run window waits for the customer; once it is closed the start runs to its end.
            foreach (var window in NSApplication.SharedApplication.Windows.Where(w => w.IsVisible))
            {
                window.PerformClose(null);
            }

            Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.True(StartupTaskManager.HasRun);
        }

        // The started app is stopped as AppShutdown.Quit does (its workers), with its timer: the
        // collections after this one run containers of their own.
        public void Dispose()
        {
            Locator.Current.GetService<IWorkersStateMachine>()?.StopAll().Wait();
            Locator.Current.GetService<TickTockTimer>()?.Dispose();
        }
    }

    [CollectionDefinition(UploadListDownloadTests.Collection, DisableParallelization = true)]
    public sealed class EndToEndCollection
    {
    }
}
