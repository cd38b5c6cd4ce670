using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// The app's container as far as the UI needs it: the UI modules as the app registers them,
    /// the settings on files in a folder of the test's own, and fakes for the services the
    /// container gets from ServicesModule (not built yet). App's statics answer from it.
    /// </summary>
    public sealed class UiContainer : IDisposable
    {
        /// <summary>
        /// The collection of the classes that point App's statics (container, locator) at their own
        /// container, set HOME or open windows: they run alone, after the parallel ones.
        /// </summary>
        public const string Collection = "AppState";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ui-" + Guid.NewGuid().ToString("N"));
        public readonly IContainer Container;
        public readonly IEventService Bus;
        public readonly ICustomerSettings CustomerSettings;

        public UiContainer()
        {
            Directory.CreateDirectory(Folder);
            var logger = new LoggerConfiguration().CreateLogger();
            Bus = new EventService(new EventLoopScheduler(), logger);
            var appSettings = new AppSettings(new SettingsDatabase(Path.Combine(Folder, "app-settings.json")));
            CustomerSettings = new CustomerSettings(new SettingsDatabase(SettingsPath), appSettings);

            var builder = new ContainerBuilder();
            builder.RegisterModule<MacUiModule>();
            builder.RegisterModule<MacPreferencesModel>();
            builder.RegisterModule<PreferencesModule>();
            builder.RegisterModule<AboutWindowModule>();
            builder.RegisterModule<SharedUIModule>();
            builder.RegisterModule<StatusPopupWindowModule>();
            builder.RegisterModule<MacCampaignModule>();
            builder.RegisterModule<OnboardingModule>();
            builder.RegisterModule<DriveWindowModule>();
            builder.RegisterType<MenuBarController>().SingleInstance();
            builder.RegisterInstance(logger).As<ILogger>();
            builder.RegisterInstance(Bus).As<IEventService>().As<IObservable<ICloudDriveEvent>>();
            builder.RegisterInstance(appSettings).As<IAppSettings>();
            builder.RegisterInstance(CustomerSettings).As<ICustomerSettings>();
            builder.RegisterType<AppInfo>().As<IAppInfo>().SingleInstance();
            builder.RegisterType<Localization>().As<ILocalization>();
            builder.RegisterType<RxAppSchedulers>().As<ISchedulers>().SingleInstance();
            builder.RegisterInstance(Fake<ICustomerInfo>.Create(f => { f.Values["Name"] = "Ann"; f.Values["Email"] = "ann@example.com"; }));
            // The osascript login items the real AppStartup asks are macOS only: a fake keeps the value.
            builder.RegisterInstance(new LoginItems()).As<IAppStartup>();
            builder.RegisterInstance(Fake<IDriveWindowController>.Create());
            // The Pictures folder of the first-run window is a folder of the test's own.
            Directory.CreateDirectory(PicturesPath);
            builder.RegisterInstance(Fake<IFolderManager>.Create(f => { f.Values["GetFolderPath"] = PicturesPath; f.Values["GetFolderName"] = "Pictures"; f.Values["IsFolderAvailable"] = true; }));
            builder.RegisterInstance(BackupScans).As<IBackupScannerService>();
            builder.RegisterInstance(Browser).As<IBrowserLauncher>();
            builder.RegisterType<DomainProvider>().As<IDomainProvider>();
            builder.RegisterType<CloudDriveWebNavigator>().As<ICloudDriveWebNavigator>().SingleInstance();
            builder.RegisterGeneric(typeof(WindowQueue<>)).As(typeof(IWindowQueue<>)).SingleInstance();
            builder.RegisterSource(new FakeSource());

            // The drive window's view model (ui-drive) only lends the about window its layout flag.
            builder.Register(_ => (DriveWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(DriveWindowViewModel))).ExternallyOwned();
            Container = builder.Build();
            PointAppAt(Container);
        }

        /// <summary>
        /// Points App's statics (container, locator) at the container, dropping what App kept from
        /// the container of the test class before.
        /// </summary>
        public static void PointAppAt(IContainer container)
        {
            var app = typeof(App);
            foreach (var field in app.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name.StartsWith("_") && f.FieldType.IsInterface))
            {
                field.SetValue(null, null);
            }

            app.GetField("_container", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, container);
            app.GetProperty(nameof(App.DependencyLocator)).SetValue(null, new AutofacDependencyResolver(container));
        }

        /// <summary>
        /// Answers an app interface nothing registers (the services of ServicesModule, the
        /// environment) with one fake each.
        /// </summary>
        private sealed class FakeSource : IRegistrationSource
        {
            public bool IsAdapterForIndividualComponents => false;

            public IEnumerable<IComponentRegistration> RegistrationsFor(Service service, Func<Service, IEnumerable<ServiceRegistration>> registrationAccessor)
            {
                var type = (service as IServiceWithType)?.ServiceType;
                var stream = type is { IsGenericType: true } && type.GetGenericTypeDefinition() == typeof(IObservable<>);
                if (type == null || registrationAccessor(service).Any() || !stream && !(type.IsInterface && (type.Namespace ?? "").StartsWith("Amazon", StringComparison.Ordinal)))
                {
                    return Array.Empty<IComponentRegistration>();
                }

                var fake = Fake<ICustomerInfo>.Of(type);
                return fake == null ? Array.Empty<IComponentRegistration>()
                    : new[] { RegistrationBuilder.ForDelegate(type, (_, _) => fake).As(service).CreateRegistration() };
            }
        }

        /// <summary>The login items, kept in memory.</summary>
        private sealed class LoginItems : IAppStartup
        {
            private bool _listed;
            public bool GetApplicationStartupStatus() => _listed;
            public bool SetApplicationStartupStatus(bool listed) => (_listed = listed) == listed;
        }

        public readonly BackupScanRecorder BackupScans = new BackupScanRecorder();
        public readonly BrowserRecorder Browser = new BrowserRecorder();

        /// <summary>Records the pages sent to the browser.</summary>
        public sealed class BrowserRecorder : IBrowserLauncher
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Launched = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public void LaunchUrl(string url) => Launched.Enqueue(url);
        }

        /// <summary>Records the backups asked for.</summary>
        public sealed class BackupScanRecorder : IBackupScannerService
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Created = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public void RequestScan(BackupScanRequest backupScanRequest) { }
            public Task CreateAndScanDefaultBackup(string path) => CreateAndScanBackup(path);
            public Task CreateAndScanBackup(string path)
            {
                Created.Enqueue(path);
                return Task.CompletedTask;
            }
        }

        public string PicturesPath => Path.Combine(Folder, "Pictures");

        public string SettingsPath => Path.Combine(Folder, "settings.json");

        public void Dispose()
        {
            Container.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition(UiContainer.Collection, DisableParallelization = true)]
    public sealed class AppStateCollection
    {
    }
}
