using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using AmazonCloudDrive.Tests.Sync;
using AmazonCloudDrive.Tests.UI;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Foundation;
using ObjCRuntime;
using Xunit;

namespace AmazonCloudDrive.Tests.Shell
{
    /// <summary>
    /// The app's container as App builds it (every Config module), its folders under a home of
    /// the test's own (HOME), the local server, recorders for the dialogs, the browser and the
    /// quit/restart of the app (their effects), and a fake for each interface only ServicesModule
    /// gives (not built yet). The collection runs alone: it sets HOME and App's locator.
    /// </summary>
    public sealed class ShellContainer : IDisposable
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldHome = System.Environment.GetEnvironmentVariable("HOME");
        private readonly object _oldLocator = App.DependencyLocator;
        private readonly object _oldContainer = ContainerField.GetValue(null);
        public readonly LocalServerFixture Server = new LocalServerFixture();
        public readonly IContainer Container;
        public readonly Recorder<IDialogService> Dialogs = Recorder<IDialogService>.Create();
        public readonly Recorder<IAppShutdown> Shutdown = Recorder<IAppShutdown>.Create();
        public readonly Recorder<IAppRestart> Restart = Recorder<IAppRestart>.Create();
        public readonly Recorder<IBrowserLauncher> Browser = Recorder<IBrowserLauncher>.Create();

        private static FieldInfo ContainerField => typeof(App).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static);

        public ShellContainer()
        {
            // The home must exist for the app's folders to be found under it.
            Directory.CreateDirectory(Home);
            System.Environment.SetEnvironmentVariable("HOME", Home);
            Directory.CreateDirectory(Constants.LocalStoragePath);

            var builder = new ContainerBuilder();
            builder.RegisterLogger();
            builder.RegisterAssemblyModules(typeof(App).Assembly);
            // ServicesModule registers them so.
            builder.RegisterType<AppUpdateService>().As<IAppUpdateService>().SingleInstance();
            builder.RegisterInstance((IDialogService)(object)Dialogs);
            builder.RegisterInstance((IAppShutdown)(object)Shutdown);
            builder.RegisterInstance((IAppRestart)(object)Restart);
            builder.RegisterInstance((IBrowserLauncher)(object)Browser);
            builder.RegisterSource(new FakeSource());
            Container = builder.Build();
            ContainerField.SetValue(null, Container);
            typeof(App).GetProperty(nameof(App.DependencyLocator)).SetValue(null, new AutofacDependencyResolver(Container));
        }

        /// <summary>A document the local server serves for https://HOST/PATH.</summary>
        public void Serve(string hostAndPath, string content)
        {
            var file = Path.Combine(Server.DataDir, "docs", hostAndPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        public void Withdraw(string hostAndPath) => File.Delete(Path.Combine(Server.DataDir, "docs", hostAndPath));

        /// <summary>
        /// Answers an app interface nothing registers (the services of ServicesModule) with a fake.
        /// </summary>
        private sealed class FakeSource : IRegistrationSource
        {
            public bool IsAdapterForIndividualComponents => false;

            public IEnumerable<IComponentRegistration> RegistrationsFor(Service service, Func<Service, IEnumerable<ServiceRegistration>> registrationAccessor)
            {
                var type = (service as IServiceWithType)?.ServiceType;
                var fake = type == null || registrationAccessor(service).Any() || !type.IsInterface || !(type.Namespace ?? "").StartsWith("Amazon", StringComparison.Ordinal)
                    ? null : Fake<IAppInfo>.Of(type);
                return fake == null ? Array.Empty<IComponentRegistration>()
                    : new[] { RegistrationBuilder.ForDelegate(type, (_, _) => fake).As(service).CreateRegistration() };
            }
        }

        public void Dispose()
        {
            ContainerField.SetValue(null, _oldContainer);
            typeof(App).GetProperty(nameof(App.DependencyLocator)).SetValue(null, _oldLocator);
            Container.Dispose();
            Server.Dispose();
            System.Environment.SetEnvironmentVariable("HOME", _oldHome);
            Directory.Delete(Home, true);
        }
    }

    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class ShellCollection : ICollectionFixture<ShellContainer>
    {
        public const string Name = "ShellJobs";
    }

    // The remote-control jobs of the shell, each through the app's own classes against the local
    // server's documents.
    [Collection(ShellCollection.Name)]
    public class ShellJobsTests
    {
        private readonly ShellContainer _app;

        public ShellJobsTests(ShellContainer app) => _app = app;

        [Fact]
        public async Task RemoteSettingsAreMergedFromTheLayersAndSaved()
        {
            var info = _app.Container.Resolve<IAppInfo>();
            _app.Serve("settings.example/config/all.config", @"{ ""settingsRefreshTimeInSeconds"": 1234, ""killMessageShowTimeInSeconds"": 5 }");
            _app.Serve($"settings.example/config/{info.Version}.config", @"{ ""killMessageShowTimeInSeconds"": 7 }");

            await _app.Container.Resolve<AppSettingsWorker>().RefreshAppSettings();

            var settings = _app.Container.Resolve<IAppSettings>();
            Assert.Equal(1234, settings.SettingsRefreshTimeInSeconds);
            Assert.Equal(7, settings.KillMessageShowTimeInSeconds);
            Assert.True(File.Exists(Path.Combine(info.LocalStoragePath, "app-settings.json")));
        }

        [Fact]
        public async Task AKillDocumentShowsItsMessageOpensItsLinkAndQuits()
        {
            var worker = _app.Container.Resolve<AppKillSwitchWorker>();
            _app.Shutdown.Calls.Clear();
            await worker.CheckKillAll();
            Assert.Empty(_app.Shutdown.Calls);

            _app.Dialogs.Values["ShowWarning"] = Task.FromResult(true);
            _app.Serve("killswitch.example/kill/all.kill", @"{ ""message"": ""Closed"", ""link"": ""https://status.example/"" }");
            try
            {
                await worker.CheckKillAll();
            }
            finally
            {
                _app.Withdraw("killswitch.example/kill/all.kill");
            }

            _app.Dialogs.WaitFor("ShowWarning(Closed,");
            Assert.Contains("LaunchUrl(https://status.example/)", _app.Browser.Calls);
            Assert.Contains("Quit()", _app.Shutdown.Calls);
        }

        [Fact]
        public async Task AnOfferedUpdateDownloadsItsInstallerFromTheServer()
        {
            var version = _app.Container.Resolve<IAppInfo>().Version;
            _app.Serve($"updates.example/update/{version}.update", @"{ ""arguments"": ""--update"", ""stubInstallerUrl"": ""https://downloads.example/mac/Installer.zip"" }");
            _app.Serve("downloads.example/mac/Installer.zip", "installer bytes");

            await _app.Container.Resolve<AppUpdaterWorker>().CheckForUpdate();

            // What was downloaded is no installer: it is not opened, and the customer is told.
            Assert.Equal("installer bytes", File.ReadAllText(Path.Combine(Path.GetTempPath(), "AmazonCloudDrive", "AmazonPhotosInstallerApp.zip")));
            _app.Dialogs.WaitFor("ShowModalDialog(");
        }

        [Fact]
        public void AnInstallerUrlEventReachesItsHandlerAndQuitsTheApp()
        {
            // As DidFinishLaunching sets it once the app is up.
            var events = NSAppleEventManager.SharedAppleEventManager;
            events.SetEventHandler(new AppDelegate(), new Selector("handleGetURLEvent:withReplyEvent:"), AEEventClass.Internet, AEEventID.GetUrl);
            _app.Shutdown.Calls.Clear();

            // A link of another scheme or to no handler is dropped.
            Assert.True(events.DispatchRawAppleEvent(UrlEvent("https://installer/quit"), AEEventClass.Internet, AEEventID.GetUrl));
            Assert.True(events.DispatchRawAppleEvent(UrlEvent("amazonphotos://nobody/quit"), AEEventClass.Internet, AEEventID.GetUrl));
            Assert.True(events.DispatchRawAppleEvent(UrlEvent("amazonphotos://installer/quit"), AEEventClass.Internet, AEEventID.GetUrl));

            _app.Shutdown.WaitFor("Quit()");
            Assert.Single(_app.Shutdown.Calls);
        }

        [Fact]
        public async Task AServiceStatusDocumentMakesTheServiceUnavailableWithItsMessage()
        {
            var detector = _app.Container.Resolve<IServiceDetector>();
            Assert.True(await detector.CheckAvailability());

            _app.Serve("service-status.example/kill/service.unavailable", @"{ ""message"": ""Down for maintenance"" }");
            try
            {
                Assert.False(await detector.CheckAvailability());
            }
            finally
            {
                _app.Withdraw("service-status.example/kill/service.unavailable");
            }

            Assert.Equal("Down for maintenance", detector.AvailabilityMessage.Message);
        }

        [Fact]
        public async Task TheOutageDocumentReachesTheOutageSettings()
        {
            _app.Serve("settings-cdn.example/config/outage-settings.config", @"{ ""outages"": { ""regions"": [ ""EU"" ] } }");
            var worker = _app.Container.Resolve<OutageSettingsWorker>();
            Assert.True(await worker.Start());
            await worker.Stop();

            var outages = _app.Container.Resolve<IOutageSettings>();
            Assert.True(SpinWait.SpinUntil(() => outages.Outages.Regions.Contains(OutageRegion.EU), TimeSpan.FromSeconds(5)));
        }

        /// <summary>A get-URL Apple event: the link in its direct-object ("----") parameter.</summary>
        private static NSAppleEventDescriptor UrlEvent(string url)
        {
            var descriptor = new NSAppleEventDescriptor();
            var parameters = (Dictionary<uint, NSAppleEventDescriptor>)typeof(NSAppleEventDescriptor).GetField("_params", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(descriptor);
            parameters[0x2D2D2D2D] = new NSAppleEventDescriptor(url);
            return descriptor;
        }
    }
}
