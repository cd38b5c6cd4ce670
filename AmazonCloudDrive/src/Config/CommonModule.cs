/*
 * Configures the Autofac container with the app's shared services, clients and settings stores.
 * Load first scans the executing assembly for databases, workers, startup tasks and event
 * handlers, then registers the explicit types one by one. HTTP traffic flows from two handler
 * factories, wrapped by the open generic AmazonDelegatingHandler<>, into clients; three of those
 * clients are named IHttpClient registrations that later service registrations pick by name.
 * Lifetimes matter: SingleInstance types are shared for the container's life, unmarked ones are
 * built anew on each resolve, and handlers are ExternallyOwned. Lazy<> arguments let
 * EndpointsProvider and the services it depends on be built despite depending on each other.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Reactive.Concurrency;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workers;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Diagnostics.Metrics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.Stats;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Cognito;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.ModalWindow;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Authentication;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.Services.Quota;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.Thumbnails;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Services.WeblabClient;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Feedback;
using Amazon.Auth.Map;
using Autofac;
using Serilog;

using Autofac.Core;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Config
{
    /// <summary>
    /// Autofac calls Load when this module is registered with a ContainerBuilder; everything below
    /// only declares registrations, and nothing is constructed until the container resolves it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CommonModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Every assembly scan below looks only at this assembly, so matching types defined
            // elsewhere are not picked up.
            var executingAssembly = Assembly.GetExecutingAssembly();

            // Load Databases
            builder.RegisterAssemblyTypes(executingAssembly)
                .Where(t => typeof(BaseDatabase).IsAssignableFrom(t))
                .AsImplementedInterfaces()
                .As<BaseDatabase>()
                .SingleInstance();

            // Load Workers
            builder.RegisterAssemblyTypes(executingAssembly)
                .Where(t => typeof(IWorker).IsAssignableFrom(t))
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            // Load future start up tasks
            builder.RegisterAssemblyTypes(executingAssembly)
                .Where(t => typeof(IStartupTask).IsAssignableFrom(t))
                .AsImplementedInterfaces()
                .AsSelf();

            // Register tasks
            builder.RegisterGeneric(typeof(WorkerTask<>)).AsSelf();
            // Open generic registrations let any WorkerTask<T> or WorkerWarmupTask<T> be resolved,
            // with a new instance per resolve because no lifetime is given.
            builder.RegisterGeneric(typeof(WorkerWarmupTask<>)).AsSelf();

            // Register Observers of IObservable events
            builder.RegisterAssemblyTypes(executingAssembly)
                .Where(t => typeof(ICloudDriveEventHandler).IsAssignableFrom(t) || typeof(ITransferEventHandler).IsAssignableFrom(t)
                    || typeof(IPerformanceEventHandler).IsAssignableFrom(t) || typeof(IConditionalCloudDriveEventHandler).IsAssignableFrom(t)
                    || typeof(IConditionalTransferEventHandler).IsAssignableFrom(t))
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            // Register Xray diagnostics reports
            builder.RegisterType<AppMetadataReport>().As<IXrayReport>().SingleInstance();
            // Several registrations exposing IXrayReport are kept side by side: resolving
            // IEnumerable<IXrayReport> yields all three, while resolving a single IXrayReport gets
            // the last one registered.
            builder.RegisterType<SettingsReport>().As<IXrayReport>().SingleInstance();
            builder.RegisterType<WorkersStateReport>().As<IXrayReport>().SingleInstance();

            // Autofac's base Module.Load adds no registrations, so where this call sits does not
            // change the container.
            base.Load(builder);

            builder.RegisterType<TickTockTimer>().AsSelf().SingleInstance();
            // ParallelDownloadManager has no lifetime set, so each consumer gets its own instance,
            // unlike the shared TickTockTimer.
            builder.RegisterType<ParallelDownloadManager>().AsSelf();

            builder.RegisterType<AppInfo>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<Infrastructure.Environment>().As<IEnvironment>().SingleInstance();
            builder.RegisterType<AppStatus>().As<IAppStatus>().SingleInstance();
            builder.RegisterType<CloudStats>().As<ICloudStats>().SingleInstance();
            builder.RegisterType<ColdBootStatus>().As<IColdBootStatus>().SingleInstance();
            // DomainProvider is built fresh for each dependency rather than shared.
            builder.RegisterType<DomainProvider>().As<IDomainProvider>();
            builder.RegisterType<ServiceDetector>().As<IServiceDetector>().SingleInstance();
            builder.RegisterType<FolderColdBootInfo>().As<IFolderColdBootInfo>().SingleInstance();
            // One registration exposes both localization interfaces, but without SingleInstance
            // each resolve still creates a new Localization.
            builder.RegisterType<Localization>().As<ILocalization>().As<Amazon.Auth.Map.ILocalization>();
            builder.RegisterType<WebProxyService>().As<IWebProxyService>().SingleInstance();

            // Exposed as every interface it implements, including IUriRedactor, which the handler
            // factories below resolve.
            builder.RegisterType<UriRedactor>().AsImplementedInterfaces();

            // Builds the authenticated handler by hand so its redirect and decompression settings
            // can be set after construction. With no lifetime given, a new handler is created on
            // every resolve, and ExternallyOwned stops the container from disposing it; the client
            // or wrapper that receives it owns it instead.
            builder.Register(c =>
            {
                var authService = c.Resolve<IAuthService>();
                var accountInfo = c.Resolve<IAccountInfo>();
                var customerSettings = c.Resolve<Mutable<ICustomerSettings>>();
                var uriRedactor = c.Resolve<IUriRedactor>();
                var healthMetricService = c.Resolve<IHealthMetricService>();
                var httpHandler = new CloudDriveHttpMessageHandler(accountInfo, authService, customerSettings, uriRedactor, healthMetricService);

                // Each option is set only when the handler reports support for it, so a platform
                // handler that lacks the feature is left as is instead of being configured.
                if (httpHandler.SupportsRedirectConfiguration)
                {
                    // With auto-redirect off, 3xx responses are returned to the caller instead of
                    // being followed automatically.
                    httpHandler.AllowAutoRedirect = false;
                }

                if (httpHandler.SupportsAutomaticDecompression)
                {
                    // Enables transparent gzip and deflate response decoding, so callers read
                    // already-decompressed content.
                    httpHandler.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
                }

                return httpHandler;
            }).AsSelf().ExternallyOwned();

            // Same setup as the handler above, but this handler gets only the URI redactor, with
            // no account, auth or settings inputs, and serves the unauthenticated clients below.
            builder.Register(c =>
            {
                var httpHandler = new AmazonHttpMessageHandler(c.Resolve<IUriRedactor>());

                if (httpHandler.SupportsRedirectConfiguration)
                {
                    httpHandler.AllowAutoRedirect = false;
                }

                if (httpHandler.SupportsAutomaticDecompression)
                {
                    httpHandler.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
                }

                return httpHandler;
            }).AsSelf().ExternallyOwned();

            // The open generic wrapper is resolved below for each handler type; ExternallyOwned
            // leaves disposal to the client that wraps it.
            builder.RegisterGeneric(typeof(AmazonDelegatingHandler<>)).AsSelf().ExternallyOwned();

            // Registered under its own type, System.Net.Http.HttpClient; each resolve builds a new
            // client around a new wrapped AmazonHttpMessageHandler chain.
            builder.Register(c =>
            {
                var appInfo = c.Resolve<IAppInfo>();
                var amazonCommonService = c.Resolve<AmazonDelegatingHandler<AmazonHttpMessageHandler>>();
                var client = new System.Net.Http.HttpClient(amazonCommonService);

                // Thirty seconds is well below HttpClient's 100-second default, so slow calls
                // through this client fail sooner.
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(appInfo.HttpUserAgentName, appInfo.Version));

                return client;
            });

            // Authenticated client for ordinary service calls, limited to 30 seconds per request.
            // Consumers select it by the name "CloudDriveServiceHttpClient".
            builder.Register(c =>
            {
                var appInfo = c.Resolve<IAppInfo>();
                var cdHttpHandler = c.Resolve<AmazonDelegatingHandler<CloudDriveHttpMessageHandler>>();
                
                var client = new AmazonHttpClient(cdHttpHandler);
                client.Timeout = TimeSpan.FromSeconds(30);
                client.UserAgent = new ProductInfoHeaderValue(appInfo.HttpUserAgentName, appInfo.Version);

                // All three AmazonHttpClient registrations also use AsSelf; resolving
                // AmazonHttpClient directly gets the last of them, the infinite-timeout transfer
                // client.
                return client;
            }).AsSelf().Named<IHttpClient>("CloudDriveServiceHttpClient");

            // Transfer client that goes through the handler without account or auth inputs; it
            // sets no Timeout, so it keeps AmazonHttpClient's default.
            builder.Register(c =>
            {
                var appInfo = c.Resolve<IAppInfo>();
                var httpHandler = c.Resolve<AmazonDelegatingHandler<AmazonHttpMessageHandler>>();

                var client = new AmazonHttpClient(httpHandler);
                client.UserAgent = new ProductInfoHeaderValue(appInfo.HttpUserAgentName, appInfo.Version);

                return client;
            }).AsSelf().Named<IHttpClient>("UnauthenticatedFileTransferHttpClient");

            // Authenticated client for file transfers. Unlike the service client it is wired with
            // an infinite timeout, so large uploads are never cut off by the client's overall
            // request limit.
            builder.Register(c =>
            {
                var appInfo = c.Resolve<IAppInfo>();
                var cdHttpHandler = c.Resolve<AmazonDelegatingHandler<CloudDriveHttpMessageHandler>>();
                
                var client = new AmazonHttpClient(cdHttpHandler);
                client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                client.UserAgent = new ProductInfoHeaderValue(appInfo.HttpUserAgentName, appInfo.Version);

                return client;
            }).AsSelf().Named<IHttpClient>("CloudDriveFileTransferHttpClient");            

            // Each settings store is a JSON-backed SettingsDatabase in the app's local storage
            // folder; SingleInstance keeps one database object per file for the app's lifetime.
            builder.Register(c =>
            {
                var appInfo = c.Resolve<IAppInfo>();
                var dbPath = Path.Combine(appInfo.LocalStoragePath, "app-settings.json");
                var db = new SettingsDatabase(dbPath);
                return new Infrastructure.AppSettings(db);
            }).As<IAppSettings>().SingleInstance();    
            
            builder.RegisterType<RegionalEndpointResolver>().As<IRegionalEndpointResolver>().SingleInstance();
            builder.RegisterType<SushiService>().As<ISushiService>().SingleInstance();
                    
            // Outage settings sit in their own file next to app-settings.json, kept apart from the
            // general app settings.
            builder.Register(c =>
            {
                var appInfo = c.Resolve<IAppInfo>();
                var dbPath = Path.Combine(appInfo.LocalStoragePath, "outage-settings.json");
                var db = new SettingsDatabase(dbPath);
                return new Infrastructure.OutageSettings(db);
            }).As<IOutageSettings>().SingleInstance();

            // Feedback campaign settings use a .config file name but the same SettingsDatabase
            // type.
            builder.Register(c =>
            {
                var appInfo = c.Resolve<IAppInfo>();
                var dbPath = Path.Combine(appInfo.LocalStoragePath, "feedback-campaign.config");
                var db = new SettingsDatabase(dbPath);
                return new FeedbackCampaignSettings(db);
            }).As<IFeedbackCampaignSettings>().SingleInstance();

            builder.RegisterMutable<ICustomerInfo>().SingleInstance();
            builder.RegisterMutable<ICustomerSettings>().SingleInstance();
            builder.RegisterMutable<IFeedbackCampaignInteractions>().SingleInstance();

            // CustomerSignOut is built fresh on each resolve.
            builder.RegisterType<CustomerSignOut>().As<ICustomerSignOut>();

            // Both registrations below touch the account info; where two registrations expose the
            // same service, Autofac resolves the last one, so IAccountInfo resolves to the shared
            // AccountInfo.
            builder.RegisterMutable<IAccountInfo>().SingleInstance();
            builder.RegisterType<AccountInfo>().As<IAccountInfo>().SingleInstance();

            builder.RegisterType<QuotaManager>().As<IQuotaManager>().AsSelf().SingleInstance();

            // EndpointsProvider depends on IEndpointsService, whose implementation
            // (CloudDriveService, below) depends on EndpointsProvider, and
            // ICloudDriveAccountService leads back to it as well. Lazy<> defers those two
            // resolutions until first use, which avoids the circular-dependency failure Autofac
            // would raise if they were resolved eagerly in the constructor.
            builder.Register(c =>
            {
                return new EndpointsProvider(
                    c.Resolve<Lazy<IEndpointsService>>(),
                    c.Resolve<Lazy<ICloudDriveAccountService>>(),
                    c.Resolve<IAppSettings>(),
                    c.Resolve<IRemoteExperimentHelper>(),
                    c.Resolve<ILogger>());
            }).As<IEndpointsProvider>().AsSelf().SingleInstance();
            
            // Wires CloudDriveService with all three named clients: short-timeout calls,
            // unauthenticated transfers and infinite-timeout authenticated transfers. It asks for
            // EndpointsProvider by concrete type, which returns the same singleton as
            // IEndpointsProvider because one registration exposes both.
            builder.Register(c =>
            {
                return new CloudDriveService(
                    httpClient: c.ResolveNamed<IHttpClient>("CloudDriveServiceHttpClient"),
                    unauthenticatedUploadClient: c.ResolveNamed<IHttpClient>("UnauthenticatedFileTransferHttpClient"),
                    uploadClient: c.ResolveNamed<IHttpClient>("CloudDriveFileTransferHttpClient"),
                    appSettings: c.Resolve<IAppSettings>(),
                    appInfo: c.Resolve<IAppInfo>(),
                    customerSettings: c.Resolve<Mutable<ICustomerSettings>>(),
                    domainProvider: c.Resolve<IDomainProvider>(),
                    localization: c.Resolve<ILocalization>(),
                    endpointsProvider: c.Resolve<EndpointsProvider>(),
                    logger: c.Resolve<ILogger>());
            }).As<IEndpointsService>().AsSelf().SingleInstance();

            // Registered only under its concrete type, so a request for ICloudDriveAccountService
            // gets the Retriable registration below, not this class.
            builder.Register(c =>
            {
                return new CloudDriveAccountService(
                    c.ResolveNamed<IHttpClient>("CloudDriveServiceHttpClient"),
                    c.Resolve<IEndpointsProvider>());
            }).AsSelf().SingleInstance();

            // These two Retriable types are what the rest of the app receives for the account and
            // drive service interfaces.
            builder.RegisterType<RetriableCloudDriveAccountService>().As<ICloudDriveAccountService>().SingleInstance();
            builder.RegisterType<RetriableCloudDriveService>().As<ICloudDriveService>().SingleInstance();
            // The storage service and both uploaders have no lifetime set and are built fresh for
            // each dependency.
            builder.RegisterType<CloudDriveStorageService>().As<ICloudDriveStorageService>();
            builder.RegisterType<Services.CloudDrive.LegacyUploader>().As<Services.CloudDrive.ILegacyUploader>();
            builder.RegisterType<Services.CloudDrive.SimpleUploader>().As<Services.CloudDrive.ISimpleUploader>();
            builder.RegisterType<NodeService>().As<INodeService>().SingleInstance();

            // Photos Services
            builder.RegisterType<ThumbnailWorker>().As<IThumbnailService>().SingleInstance();
            // Any constructor parameter typed IHttpClient is filled with the named service client,
            // so PhotosService gets the 30-second authenticated client without a default
            // IHttpClient existing.
            builder.RegisterType<PhotosService>()
                        .WithParameter((info, ctx) => info.ParameterType == typeof(IHttpClient), (info, ctx) => ctx.ResolveNamed<IHttpClient>("CloudDriveServiceHttpClient"))
                        .AsSelf().SingleInstance();

            // PhotosService is exposed only as itself; consumers of IPhotosService get this
            // Retriable registration.
            builder.RegisterType<RetriablePhotosService>().As<IPhotosService>().SingleInstance();

            // Multipart Components
            RegisterMultipartComponents(builder);
            // PartCoordinator is shared, while each MultipartUploader resolve creates a new
            // uploader.
            builder.RegisterType<PartCoordinator>().As<IPartCoordinator>().SingleInstance();
            builder.RegisterType<MultipartUploader>().As<IMultipartUploader>();

            builder.RegisterType<CognitoIdentityService>().AsSelf().SingleInstance();

            // File System
            builder.RegisterType<FileSystemWalker>().As<IFileSystemWalker>().SingleInstance();
            // Registered as its own type, equivalent to AsSelf, and built fresh per resolve.
            builder.RegisterType<StandardFileSystemEnumerator>().As<StandardFileSystemEnumerator>();
            builder.RegisterType<FileSystemCounter>().As<IFileSystemCounter>().SingleInstance();

            // Event Service
            builder.RegisterType<EventService>()
                .WithParameter(new TypedParameter(typeof(IScheduler), new EventLoopScheduler()))
                .As<IEventService>().As<IObservable<ICloudDriveEvent>>().SingleInstance();

            // Transfer events get a separate scheduler thread so heavy transfer traffic is not
            // queued behind cloud drive events.
            builder.RegisterType<TransferEventService>()
                .WithParameter(new TypedParameter(typeof(IScheduler), new EventLoopScheduler()))
                .As<ITransferEventService>().As<IObservable<ITransferEvent>>().SingleInstance();

            builder.RegisterType<BackupEventService>()
                .WithParameter(new TypedParameter(typeof(IScheduler), new EventLoopScheduler()))
                .As<IBackupEventService>().As<IObservable<Services.Events.Models.IBackupEvent>>().SingleInstance();

            builder.RegisterType<PerformanceEventService>()
                .WithParameter(new TypedParameter(typeof(IScheduler), new EventLoopScheduler()))
                .As<IPerformanceEventService>().As<IObservable<Services.Events.Models.IPerformanceEvent>>().SingleInstance();

            builder.RegisterType<CloudDriveWebNavigator>().As<ICloudDriveWebNavigator>().SingleInstance();

            builder.RegisterType<RxAppSchedulers>().As<ISchedulers>().SingleInstance();

            builder.RegisterType<ObservableFileSystemWatcherFactory>().As<IObservableFileSystemWatcherFactory>().SingleInstance();

            builder.RegisterType<AppModeHandler>().As<IAppModeHandler>().SingleInstance();

            builder.RegisterType<SyncToBackupMigrationHelper>().As<ISyncToBackupMigrationHelper>().SingleInstance();

            // Not shared: every consumer of IAggregator<string> gets its own aggregator.
            builder.RegisterType<Aggregator<string>>().As<IAggregator<string>>();

            builder.RegisterType<MetricsDenier>().As<IMetricsDenier>().SingleInstance();

            // Like the task generics above, any WarmUpTask<T> resolves to a new instance per
            // request.
            builder.RegisterGeneric(typeof(WarmUpTask<>)).AsSelf();
            builder.RegisterType<AutoSaveCloudChanges>().As<IAutoSaveCloudChanges>();
            builder.RegisterType<PathUtility>().As<IPathUtility>();
            builder.RegisterType<AllowedScheduleFolderStrategy>().As<IAllowedScheduleFolderStrategy>();

            builder.RegisterType<ExternalDriveService>().As<IExternalDriveService>();

            // A SingleInstance open generic yields one shared queue per type argument, such as one
            // for each T of IWindowQueue<T>.
            builder.RegisterGeneric(typeof(WindowQueue<>)).As(typeof(IWindowQueue<>)).SingleInstance();

            builder.RegisterType<Clock>().As<IClock>().SingleInstance();

            builder.RegisterType<XrayReporter>().As<IXrayReporter>().SingleInstance();

            builder.RegisterType<ModalWindowService>().As<IModalWindowService>().SingleInstance();

            builder.RegisterType<WebCookieManager>().As<IWebCookieManager>().SingleInstance();

            builder.RegisterType<FeatureGateManager>().As<IFeatureGateManager>().SingleInstance();

            builder.RegisterType<FeedbackService>()
                .As<IFeedbackService>().SingleInstance();

            builder.RegisterType<FeedbackViewService>()
                .As<IFeedbackViewService>().SingleInstance();

            RegisterWeblabComponents(builder);

            builder.RegisterType<AccountStatusValidator>().As<IAccountStatusValidator>().SingleInstance();
            // Both thumbnail services are closed over AppKit's NSImage, tying them to macOS image
            // types.
            builder.RegisterType<NativeThumbnailGenerator>().As<IThumbnailGenerator<AppKit.NSImage>>().SingleInstance();
            builder.RegisterType<LocalThumbnailProvider>().As<IThumbnailProvider<AppKit.NSImage>>().SingleInstance();
        }        

        /// <summary>
        /// MultipartUploadService is built with the infinite-timeout authenticated transfer client,
        /// so long part uploads are not cut off by the client timeout.
        /// </summary>
        private static void RegisterMultipartComponents(ContainerBuilder builder)
            {
                builder.Register(c =>
                {
                    return new MultipartUploadService(
                        c.ResolveNamed<IHttpClient>("CloudDriveFileTransferHttpClient"),
                        c.Resolve<IEndpointsProvider>(),
                        c.Resolve<IPartCoordinator>(),
                        c.Resolve<IAppSettings>(),
                        c.Resolve<Mutable<ICustomerSettings>>());
                }).AsSelf().SingleInstance();

                // The concrete upload service is registered only as itself;
                // IMultipartUploadService resolves to this Retriable type.
                builder.RegisterType<RetriableMultipartUploadService>().As<IMultipartUploadService>().SingleInstance();

                // Both services are shared and exposed under every interface they implement.
                builder.RegisterType<CheckProgressService>().AsImplementedInterfaces().SingleInstance();
                builder.RegisterType<AbortMultipartUploadService>().AsImplementedInterfaces().SingleInstance();
            }

        /// <summary>
        /// WeblabService is exposed only as itself; IWeblabService resolves to
        /// RetriableWeblabService, which is built with the parameter from
        /// SimpleResolvedParameter.Replacing.
        /// </summary>
        private static void RegisterWeblabComponents(ContainerBuilder builder)
        {
            builder.RegisterType<WeblabRegistry>().As<IWeblabRegistry>().SingleInstance();
            builder.RegisterType<WeblabEndpointsBuilder>().As<IWeblabEndpointsBuilder>().SingleInstance();

            builder.RegisterType<WeblabService>().AsSelf().SingleInstance();

            builder.RegisterType<RetriableWeblabService>()
                .WithParameter(SimpleResolvedParameter.Replacing<IWeblabService, WeblabService>())
                .As<IWeblabService>().SingleInstance();

            builder.RegisterType<WeblabCache>().As<IWeblabCache>().SingleInstance();
            // WeblabManager is exposed under every interface it implements, all sharing one
            // instance.
            builder.RegisterType<WeblabManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<RemoteExperimentHelper>().As<IRemoteExperimentHelper>().SingleInstance();

            // One shared WeblabDesktopClient serves requests for both its own type and
            // IWeblabExperimentHelper.
            builder.RegisterType<WeblabDesktopClient>().AsSelf().As<IWeblabExperimentHelper>().SingleInstance();
        }
}
}
