/*
 * Registers manual upload and download services with Autofac, plus a shared file filter. Upload
 * registration sets up the schedule and upload databases and managers, the conflict strategy and
 * two upload strategies, and a factory that picks one strategy from the app settings each time
 * IUploadStrategy is resolved. Download registration adds its database, service, conflict resolver
 * and command.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;
using Autofac;

namespace Amazon.CloudDrive.Config;

/// <summary>An Autofac module containing manual up and download type registrations.</summary>
[ExcludeFromCodeCoverage]
public class ManualTransferModule : Module
{
    /// <inheritdoc />
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        RegisterUploadTypes(builder);
        RegisterDownloadTypes(builder);

        // One FileFilter instance serves every IFileSystemFilter consumer.
        _ = builder.RegisterType<FileFilter>().As<IFileSystemFilter>().SingleInstance();
    }

    /// <summary>Register our manual upload types in an autofac context.</summary>
    /// <param name="builder">The autofac container builder.</param>
    private static void RegisterUploadTypes(ContainerBuilder builder)
    {
        _ = builder.RegisterType<SchedulesDatabase>().As<ISchedulesDatabase>().SingleInstance();
        _ = builder.RegisterMutable<IManualUploadDatabase>().SingleInstance();
        _ = builder.RegisterMutable<IManualUploadService>().SingleInstance();
        // One singleton is exposed under both interfaces, so IManualUploadDatabase and
        // IAutoSaveDatabase consumers share the same object.
        _ = builder.RegisterType<ManualUploadDatabase>().As<IManualUploadDatabase, IAutoSaveDatabase>().SingleInstance();
        _ = builder.RegisterType<SchedulesManager>().As<ISchedulesManager>().SingleInstance();
        // No lifetime is given, so each resolve, by interface or by class, creates a new strategy.
        _ = builder.RegisterType<NameConflictStrategy>().As<IConflictStrategy>().AsSelf();

        // upload strategies
        _ = builder.RegisterType<SmallFileSizeUploadStrategy>().AsSelf();
        _ = builder.RegisterType<WeighedUploadStrategy>().AsSelf();

        // No lifetime is set, so the setting is read again on every resolve: "weighed" gives
        // WeighedUploadStrategy, "small-large" gives SmallFileSizeUploadStrategy, and any other
        // value, including null, falls back to the weighed strategy.
        _ = builder.Register<IUploadStrategy>((context, parameters) =>
        {
            IAppSettings appSettings = context.Resolve<IAppSettings>();

            switch(appSettings.UploadStrategyType)
            {
            case "weighed":
                return context.Resolve<WeighedUploadStrategy>();
            case "small-large":
                return context.Resolve<SmallFileSizeUploadStrategy>();
            default:
                return context.Resolve<WeighedUploadStrategy>();
            }
        }).As<IUploadStrategy>();
    }

    /// <summary>Register our manual download types in an autofac context.</summary>
    /// <param name="builder">The autofac container builder.</param>
    private static void RegisterDownloadTypes(ContainerBuilder builder)
    {
        _ = builder.RegisterMutable<IManualDownloadDatabase>().SingleInstance();
        _ = builder.RegisterMutable<IManualDownloadService>().SingleInstance();
        // Exposed under every interface it implements, with a new instance per resolve.
        _ = builder.RegisterType<DownloadFilesConflictResolver>().AsImplementedInterfaces();
        _ = builder.RegisterType<ManualDownloadCommand>().AsSelf();
    }
}
