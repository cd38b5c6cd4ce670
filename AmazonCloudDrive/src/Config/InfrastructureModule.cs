/*
 * Registers the app's core infrastructure services with Autofac, most of them behind an interface.
 * The event sources, menu bar pieces, notifications, app info, overlays, drag and drop and URL
 * routing are single instances, so every consumer shares one object and its state. The updater,
 * browser launcher, hashing and file system helpers get a new object on each resolve. Only the
 * updater is built by a lambda, so that it can take a named HTTP client.
 */
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.Url;
using Amazon.CloudDrive.Infrastructure.Url.Handlers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.IconOverlays;
using Amazon.CloudDrive.Services.MenuBar;
using Autofac;
using JetBrains.Annotations;
using NullGuard;
using System.Linq;
using System.Reflection;
using Module = Autofac.Module;

namespace Amazon.CloudDrive.Config
{
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    internal class InfrastructureModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered by lambda so the updater gets the named unauthenticated transfer client
            // rather than the default IHttpClient.
            builder
                .Register(
                    c => new AppUpdater(
                        c.ResolveNamed<IHttpClient>("UnauthenticatedFileTransferHttpClient"),
                        c.Resolve<Serilog.ILogger>(),
                        c.Resolve<IAppShutdown>(),
                        c.Resolve<IAppInfo>(),
                        c.Resolve<IAppSettings>()))
                .As<IAppUpdater>();
            
            // One shared source, so every subscriber listens to the same instance rather than each
            // getting its own.
            builder
                .RegisterType<PowerChangeEventSource>()
                .As<IPowerChangeEventSource>()
                .SingleInstance();
            
            builder
                .RegisterType<NetworkChangeEventSource>()
                .As<INetworkChangeEventSource>()
                .SingleInstance();

            // Both controllers have no As clause, so they resolve only by their concrete types,
            // each as one shared instance.
            builder.RegisterType<PreloadedMenuBarController>().SingleInstance();
            builder.RegisterType<MenuBarController>().SingleInstance();
            // Both services come from one registration, so IAppIconService and
            // MenuBarAppIconService resolve to the same singleton.
            builder.RegisterType<MenuBarAppIconService>()
                .As(typeof(IAppIconService))
                .AsSelf()
                .SingleInstance();

            // Default lifetime: each resolve gets a new launcher.
            builder.RegisterType<BrowserLauncher>()
                .As(typeof(IBrowserLauncher));

            builder.RegisterType<ToastNotificationService>()
                .As<IToastNotificationService>()
                .SingleInstance();

            // AppInfo is registered twice, once per interface. Each registration is its own
            // singleton, so the two interfaces resolve to different AppInfo objects.
            builder
                .RegisterType<AppInfo>()
                .As<Amazon.Auth.Map.IAppInfo>()
                .SingleInstance();

            builder
                .RegisterType<AppInfo>()
                .As<IAppInfo>()
                .SingleInstance();

            builder.RegisterType<IconOverlayService>()
                .As<IIconOverlayService>()
                .SingleInstance();

            // FastHashService and FileSystem below use the default lifetime, so each consumer gets
            // its own instance.
            builder
                .RegisterType<FastHashService>()
                .As<IFastHashService>();

            builder
                .RegisterType<FileSystem>()
                .As<IFileSystem>();

            // A single drag-and-drop handler and a single URL router serve the whole app.
            builder
                .RegisterType<DragDropHandler>()
                .As<IDragDropHandler>()
                .SingleInstance();
            builder
                .RegisterType<UrlRouter>()
                .As<IUrlRouter>()
                .SingleInstance();

            // Every type in this assembly that implements IUrlHandler is picked up automatically,
            // each as a single instance exposed through all of its interfaces. A new handler needs
            // no registration here.
            builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                .Where(t => typeof(IUrlHandler).IsAssignableFrom(t))
                .AsImplementedInterfaces()
                .SingleInstance();


            base.Load(builder);
        }
    }
}
