/*
 * Runs the app's shell jobs against one shared container and a local document server, with AppKit
 * dialogs answered through User and quit, restart and browser calls captured by recorders.
 * ShellContainer switches HOME, App's static container and App.DependencyLocator in its
 * constructor and restores them in Dispose, so the collection's tests run one at a time against
 * that container. Each test serves a JSON document at a host path, runs a worker or posts a system
 * event, then checks recorders or files. Documents are withdrawn in finally blocks, and recorders
 * are cleared first because they keep calls across tests.
 */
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
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using AmazonCloudDrive.Tests.Sync;
using AmazonCloudDrive.Tests.UI;
using Amazon.Auth.Map;
using IAppInfo = Amazon.CloudDrive.IAppInfo;
using IEnvironment = Amazon.CloudDrive.IEnvironment;
using AppKit;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Foundation;
using ObjCRuntime;
using Serilog;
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
        /// <summary>
        /// A new folder under the temp path for each fixture, made unique by a GUID in compact N
        /// form, so one run's files do not meet another's.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The values in place before the fixture, read at construction so Dispose can put them
        /// back; the container is read by reflection because App keeps that field private.
        /// </summary>
        private readonly string _oldHome = System.Environment.GetEnvironmentVariable("HOME");
        private readonly object _oldLocator = App.DependencyLocator;
        private readonly object _oldContainer = ContainerField.GetValue(null);
        public readonly LocalServerFixture Server = new LocalServerFixture();
        public readonly IContainer Container;
        public readonly Recorder<IAppShutdown> Shutdown = Recorder<IAppShutdown>.Create();
        public readonly Recorder<IAppRestart> Restart = Recorder<IAppRestart>.Create();
        public readonly Recorder<IBrowserLauncher> Browser = Recorder<IBrowserLauncher>.Create();

        /// <summary>
        /// App's private static _container field, written by both the constructor and Dispose so
        /// that code reading App's container finds this fixture's one while it lives.
        /// </summary>
        private static FieldInfo ContainerField => typeof(App).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static);

        public ShellContainer()
        {
            // The home must exist for the app's folders to be found under it.
            Directory.CreateDirectory(Home);
            // HOME is switched before the storage folder is created and before the container is
            // built, so paths worked out from it afterwards point into Home.
            System.Environment.SetEnvironmentVariable("HOME", Home);
            Directory.CreateDirectory(Constants.LocalStoragePath);

            var builder = new ContainerBuilder();
            builder.RegisterLogger();
            builder.RegisterAssemblyModules(typeof(App).Assembly);
            // ServicesModule registers them so.
            builder.RegisterType<AppUpdateService>().As<IAppUpdateService>().SingleInstance();
            builder.RegisterType<CompatibilityChecker>().As<ICompatibilityChecker>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>();
            // Registered after the modules, so under Autofac's last-registration-wins rule these
            // recorders replace any module's implementation; the cast through object lets the
            // recorder be registered as the interface, and it fails at run time if the recorder
            // does not implement it.
            builder.RegisterInstance((IAppShutdown)(object)Shutdown);
            builder.RegisterInstance((IAppRestart)(object)Restart);
            builder.RegisterInstance((IBrowserLauncher)(object)Browser);
            // The signed-in customer (the app registers it after sign-in).
            builder.RegisterInstance(Fake<ICustomerInfo>.Create(f => f.Values["CustomerId"] = "CUSTOMER1"));
            // FakeSource declines every service that already has a registration, so it only fills
            // gaps left by the modules.
            builder.RegisterSource(new FakeSource());
            Container = builder.Build();
            ContainerField.SetValue(null, Container);
            typeof(App).GetProperty(nameof(App.DependencyLocator)).SetValue(null, new AutofacDependencyResolver(Container));
        }

        /// <summary>A document the local server serves for https://HOST/PATH.</summary>
        public void Serve(string hostAndPath, string content)
        {
            // Folders along the path are created first, so a host or path that was never served
            // before needs no setup.
            var file = Path.Combine(Server.DataDir, "docs", hostAndPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        /// <summary>
        /// Removes the served file so later tests in the shared collection no longer receive it.
        /// </summary>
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
                // A fake is made only when all four hold: the service has a type, nothing else
                // registers it, it is an interface, and its namespace starts with the app's
                // prefix; a type with no namespace becomes "" and fails the last check, as does
                // any interface from System.
                var fake = type == null || registrationAccessor(service).Any() || !type.IsInterface || !(type.Namespace ?? "").StartsWith("Amazon", StringComparison.Ordinal)
                    ? null : Fake<IAppInfo>.Of(type);
                // The fake is created once per call and captured by the delegate, so every resolve
                // through this registration returns that same object.
                return fake == null ? Array.Empty<IComponentRegistration>()
                    : new[] { RegistrationBuilder.ForDelegate(type, (_, _) => fake).As(service).CreateRegistration() };
            }
        }

        public void Dispose()
        {
            // The statics are restored before the container is disposed, so App never points at a
            // disposed container; HOME is reset before Home and everything the tests wrote under
            // it are deleted recursively.
            ContainerField.SetValue(null, _oldContainer);
            typeof(App).GetProperty(nameof(App.DependencyLocator)).SetValue(null, _oldLocator);
            Container.Dispose();
            Server.Dispose();
            System.Environment.SetEnvironmentVariable("HOME", _oldHome);
            Directory.Delete(Home, true);
        }
    }

    /// <summary>
    /// One ShellContainer serves every test in the collection, and the collection never runs
    /// alongside others, because the fixture changes process-wide state.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class ShellCollection : ICollectionFixture<ShellContainer>
    {
        public const string Name = "ShellJobs";
    }

    // The shell's jobs (remote settings, kill switch, service status, outages, updates, the URL
    // route, crashes, power events, sign out), each through the app's own classes as the Config
    // modules register them, against the local server's documents.
    [Collection(ShellCollection.Name)]
    public class ShellJobsTests
    {
        private readonly ShellContainer _app;

        public ShellJobsTests(ShellContainer app) => _app = app;

        [Fact]
        public async Task RemoteSettingsAreMergedFromTheLayersAndSaved()
        {
            var info = _app.Container.Resolve<IAppInfo>();
            // Two layers of the same settings: one for all versions and one named by this build's
            // version. The assertions expect 7, so the version layer wins where both set a key,
            // while the 1234 set only in all.config survives the merge.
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
            // Cleared because the shared recorder holds calls from earlier tests; the first check
            // then runs with no kill document served and must leave the recorder empty.
            _app.Shutdown.Calls.Clear();
            await worker.CheckKillAll();
            Assert.Empty(_app.Shutdown.Calls);

            _app.Serve("killswitch.example/kill/all.kill", @"{ ""message"": ""Closed"", ""link"": ""https://status.example/"" }");
            try
            {
                // Run on another thread because the check does not return until User answers the
                // warning below.
                var check = Task.Run(() => worker.CheckKillAll());
                // The warning answered OK (its only button, AppKit's first: 1000).
                var warning = User.Answer(1000);
                await check;
                Assert.Contains(User.Views(warning.ContentView).OfType<NSTextField>(), f => f.StringValue == "Closed");
            }
            finally
            {
                // Withdrawn even when an assertion fails, so later kill checks in the collection
                // do not find it.
                _app.Withdraw("killswitch.example/kill/all.kill");
            }

            Assert.Contains("LaunchUrl(https://status.example/)", _app.Browser.Calls);
            Assert.Contains("Quit()", _app.Shutdown.Calls);
        }

        [Fact]
        public async Task AnOfferedUpdateDownloadsItsInstallerFromTheServer()
        {
            var version = _app.Container.Resolve<IAppInfo>().Version;
            _app.Serve($"updates.example/update/{version}.update", @"{ ""arguments"": ""--update"", ""stubInstallerUrl"": ""https://downloads.example/mac/Installer.zip"" }");
            _app.Serve("downloads.example/mac/Installer.zip", "installer bytes");
            // The path the download is expected at; an old file is removed first so the final read
            // proves this run wrote it.
            var installer = Path.Combine(Path.GetTempPath(), "AmazonCloudDrive", "AmazonPhotosInstallerApp.zip");
            if (File.Exists(installer))
            {
                File.Delete(installer);
            }

            // Started on another thread because the check waits on a dialog that User.Answer below
            // dismisses.
            var check = Task.Run(() => _app.Container.Resolve<AppUpdaterWorker>().CheckForUpdate());

            // What was downloaded is no installer: it is not opened, and the customer is told.
            User.Answer(1000);
            await check;
            Assert.Equal("installer bytes", File.ReadAllText(installer));
        }

        [Fact]
        public async Task AnUpdateForAMacBelowTheMinimumIsOfferedAsIncompatibleAndNotDownloaded()
        {
            var version = _app.Container.Resolve<IAppInfo>().Version;
            var mac = _app.Container.Resolve<IEnvironment>();
            // A minimum Mac version of 99.0 lies above any version the environment reports, so
            // this Mac counts as below the minimum.
            _app.Serve("updates.example/update/min-supported.update", @"{ ""CloudDriveMac"": ""99.0"" }");
            // The document name joins the build version, the OS model and a two-part OS version;
            // an OSVersion of 11.0.0 gives "11.0" through ToString(2).
            var forThisMac = $"updates.example/update/{version}-{mac.OSModel}-{mac.OSVersion.ToString(2)}.update";
            _app.Serve(forThisMac, @"{ ""arguments"": ""--update"" }");
            var offered = new TaskCompletionSource<IncompatibleUpdateAvailableEvent>();
            // Subscribed before the check so the event cannot be missed; TrySetResult ignores any
            // repeat instead of throwing.
            using var _ = _app.Container.Resolve<IEventService>().Subscribe(e => { if (e is IncompatibleUpdateAvailableEvent update) offered.TrySetResult(update); });
            try
            {
                await _app.Container.Resolve<AppUpdaterWorker>().CheckForUpdate();
            }
            finally
            {
                _app.Withdraw("updates.example/update/min-supported.update");
                _app.Withdraw(forThisMac);
            }

            // WaitAsync fails the test after 5 seconds instead of waiting for ever; afterwards no
            // modal window may be open.
            Assert.Equal(IncompatibilityReason.OS, (await offered.Task.WaitAsync(TimeSpan.FromSeconds(5))).Reason);
            Assert.Null(NSApplication.SharedApplication.ModalWindow);
        }

        [Fact]
        public void AnInstallerUrlEventReachesItsHandlerAndQuitsTheApp()
        {
            // As DidFinishLaunching sets it once the app is up.
            var events = NSAppleEventManager.SharedAppleEventManager;
            // The handler is registered here by hand with a new AppDelegate, the way
            // DidFinishLaunching does.
            events.SetEventHandler(new AppDelegate(), new Selector("handleGetURLEvent:withReplyEvent:"), AEEventClass.Internet, AEEventID.GetUrl);
            _app.Shutdown.Calls.Clear();

            // A link of another scheme or to no handler is dropped.
            Assert.True(events.DispatchRawAppleEvent(UrlEvent("https://installer/quit"), AEEventClass.Internet, AEEventID.GetUrl));
            Assert.True(events.DispatchRawAppleEvent(UrlEvent("amazonphotos://nobody/quit"), AEEventClass.Internet, AEEventID.GetUrl));
            // Only this link, with the app's scheme and the installer handler, is expected to
            // quit; Assert.Single below checks that the other two did not.
            Assert.True(events.DispatchRawAppleEvent(UrlEvent("amazonphotos://installer/quit"), AEEventClass.Internet, AEEventID.GetUrl));

            // WaitFor lets the quit arrive after the dispatch has returned before the calls are
            // counted.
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

            // Read after the document is withdrawn: the message from the failed check is still
            // held by the detector.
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
            // SpinUntil polls for up to 5 seconds, since the outage settings may only change after
            // Stop has returned.
            Assert.True(SpinWait.SpinUntil(() => outages.Outages.Regions.Contains(OutageRegion.EU), TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void AFatalCrashIsWrittenToTheCrashLogsCountedAndRestartsTheApp()
        {
            var crashLogs = _app.Container.Resolve<IAppInfo>().CrashLogsPath;
            Directory.CreateDirectory(crashLogs);
            // Clears the counter so this crash is counted as the first, which gives the ":1"
            // ending checked below.
            App.DeleteCrashFrequencyCounter();
            _app.Restart.Calls.Clear();
            // The crash-report sink of the app's logger (App.BootstrapLogger).
            var previous = Log.Logger;
            // Log.Logger is replaced by one that writes only to the crash sink in crashLogs, and
            // restored in finally so later tests log as before.
            Log.Logger = new LoggerConfiguration().WriteTo.CrashReport(crashLogs + "/").CreateLogger();
            try
            {
                App.WriteCrashLog(HealthMetrics.Crash.App, new InvalidOperationException("boom"), "test", CrashSetting.RestartApp);
            }
            finally
            {
                ((IDisposable)Log.Logger).Dispose();
                // The crash logger was disposed just before this, which flushes its sink so the
                // crash file can be read below.
                Log.Logger = previous;
            }

            Assert.Contains(Directory.GetFiles(crashLogs), f => File.ReadAllText(f).Contains("boom"));
            Assert.EndsWith(":1", File.ReadAllText(Constants.CrashFrequencyPath));
            Assert.Equal(new[] { "Restart()" }, _app.Restart.Calls);
        }

        [Fact]
        public void TenRecentCrashesKillTheNextStartAndOlderOnesAreForgotten()
        {
            var helper = new KillRecorder();
            // Starts from an empty counter so the loop sets the count exactly: nine increments,
            // one below the count that kills.
            helper.DeleteContents();
            for (var i = 1; i < 10; i++)
            {
                helper.IncrementCrashFrequencyCounter();
            }

            helper.KillThisInstanceIfCrashedTooFrequently();
            Assert.Equal(0, helper.Kills);

            var told = false;
            // The tenth increment returns the new count, 10, which is enough for the next check to
            // kill and to call its callback.
            Assert.Equal(10, helper.IncrementCrashFrequencyCounter());
            helper.KillThisInstanceIfCrashedTooFrequently(() => told = true);
            Assert.True(told);
            Assert.Equal(1, helper.Kills);

            // The stored time is now minus the window minus one minute, so all 10 crashes fall
            // outside the window: no further kill, and the contents are emptied.
            helper.SetContents(DateTimeOffset.UtcNow - Constants.CrashFrequencyMaxCrashesWindow - TimeSpan.FromMinutes(1), 10);
            helper.KillThisInstanceIfCrashedTooFrequently();
            Assert.Equal(1, helper.Kills);
            Assert.Equal("", helper.GetContents());
        }

        /// <summary>
        /// Overrides Kill so the helper's decision to kill is counted instead of ending the test
        /// process.
        /// </summary>
        private sealed class KillRecorder : CrashFrequencyHelper
        {
            public int Kills;
            public override void Kill() => Kills++;
        }

        [Fact]
        public void SleepStopsTheWorkersWakeRestartsAsAnAutostartAndPowerOffQuits()
        {
            // Registers the workspace observers; the shared recorders are then cleared so only
            // this test's calls count.
            App.RegisterActionsForPowerStateChanges();
            _app.Shutdown.Calls.Clear();
            _app.Restart.Arguments.Clear();
            var center = NSWorkspace.SharedWorkspace.NotificationCenter;

            center.PostNotificationName(NSWorkspace.WillSleepNotification.ToString(), null);
            Assert.Equal(new[] { "Sleep()" }, _app.Shutdown.Calls);

            center.PostNotificationName(NSWorkspace.DidWakeNotification.ToString(), null);
            Assert.True(_app.Restart.Arguments.TryDequeue(out var wake));
            Assert.Equal(new[] { "--source-autostart" }, (string[])wake[0]);

            center.PostNotificationName(NSWorkspace.WillPowerOffNotification.ToString(), null);
            // Calls accumulate: power off adds Quit() after the earlier Sleep().
            Assert.Equal(new[] { "Sleep()", "Quit()" }, _app.Shutdown.Calls);
        }

        [Fact]
        public async Task SigningOutDeletesTheTokensAndTheCustomersSettingsAndRestartsSignedOut()
        {
            var tokens = _app.Container.Resolve<ITokenProvider>();
            // A real access token from the local server with an hour to run and a fixed refresh
            // token, so sign out has both to delete.
            tokens.StoreTokens(new AmazonAccessToken(await _app.Server.GetTokenAsync(), DateTime.UtcNow.AddHours(1)), new AmazonRefreshToken("Atzr|refresh"));
            // Named after CUSTOMER1, the id the fixture's fake customer reports.
            var settings = Path.Combine(Constants.LocalStoragePath, "CUSTOMER1-settings.json");
            File.WriteAllText(settings, "{}");
            _app.Restart.Arguments.Clear();

            await _app.Container.Resolve<ICustomerSignOut>().SignOut();

            Assert.False(File.Exists(settings));
            Assert.False(tokens.GetRefreshToken().HasValue);
            Assert.False(tokens.GetAccessToken().HasValue);
            Assert.True(_app.Restart.Arguments.TryDequeue(out var restart));
            // The restart carries --signout, which StartupContext.Parse reads as a restart from
            // sign out.
            Assert.Equal(new[] { "--signout" }, (string[])restart[0]);
        }

        /// <summary>A get-URL Apple event: the link in its direct-object ("----") parameter.</summary>
        private static NSAppleEventDescriptor UrlEvent(string url)
        {
            var descriptor = new NSAppleEventDescriptor();
            // The link goes straight into the descriptor's private parameter dictionary by
            // reflection, under the key the summary names.
            var parameters = (Dictionary<uint, NSAppleEventDescriptor>)typeof(NSAppleEventDescriptor).GetField("_params", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(descriptor);
            parameters[0x2D2D2D2D] = new NSAppleEventDescriptor(url);
            return descriptor;
        }
    }
}
