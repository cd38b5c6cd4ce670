/*
 * Registers the app's services with Autofac: metrics and the Minerva client, sync and backup
 * storage and path mapping, scanners, enumeration and the sync rule engine. Rule and operation
 * classes are found by scanning this assembly, and the resolver is built by a factory that
 * resolves each rule type listed on Resolver. Most services are singletons. Resolving the Minerva
 * client first writes an embedded config file into the Minerva logs folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Amazon.CloudDrive.Diagnostics.Metrics;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.AutoFixError;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Amazon.CloudDrive.Services.FilesSync.SyncRules;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.Services.Upsell;
using Amazon.CloudDrive.StartupTasks;
using Amazon.Minerva.Api;
using Autofac;
using Serilog;
using ReactiveUI;
using Module = Autofac.Module;

namespace Amazon.CloudDrive.Config;

/// <summary>An Autofac module handling type registrations for the app's services.</summary>
[ExcludeFromCodeCoverage]
public class ServicesModule : Module
{
    /// <inheritdoc />
    protected override void Load(ContainerBuilder builder)
    {
        // Scanned below for IRule and Operation implementations, so only types compiled into this
        // assembly are picked up.
        Assembly assembly = Assembly.GetExecutingAssembly();

        RegisterMetricServices(builder);
        // No lifetime is given, so each resolve creates a new backup storage service; the same
        // holds for ReuploadNodeHandler and the two contexts below.
        _ = builder.RegisterType<BackupStorageService>().As<IBackupStorageService>();
        _ = builder.RegisterType<AppUpdateService>().As<IAppUpdateService>().SingleInstance();
        _ = builder.RegisterType<CompatibilityChecker>().As<ICompatibilityChecker>().SingleInstance();
        _ = builder.RegisterType<ReuploadNodeHandler>();
        _ = builder.RegisterType<SyncContext>().As<ISyncContext>();
        _ = builder.RegisterType<ManualUploadContext>().As<IManualUploadContext>();
        _ = builder.RegisterType<UpsellAvailabilityService>().As<IUpsellAvailabilityService>().SingleInstance();

        _ = builder.RegisterType<FilesSyncDatabase>().As<IFilesSyncDatabase>().SingleInstance();
        _ = builder.RegisterMutable<IFilesSyncDatabase>().SingleInstance();
        _ = builder.RegisterType<FilesSyncStorageService>().As<IFilesSyncStorageService>().SingleInstance();
        _ = builder.RegisterType<FilesSyncMetadata>().As<IFilesSyncMetadata>().SingleInstance();
        _ = builder.RegisterType<SyncPathMapper>().As<ISyncPathMapper>().SingleInstance();
        _ = builder.RegisterType<SelectiveSyncService>().As<ISelectiveSyncService>().SingleInstance();

        // This is a separate registration from the one above, so it holds its own singleton:
        // resolving SelectiveSyncService by class and by interface yields different objects.
        _ = builder.RegisterType<SelectiveSyncService>().SingleInstance();

        _ = builder.RegisterType<ContextMenuHelper>().SingleInstance();

        _ = builder.RegisterType<ContextMenuPaths>().As<IContextMenuPaths>().SingleInstance();

        _ = builder.RegisterMutable<IFolderScannerService>();

        // Each IRule class is registered by class and by interface, per dependency; the class
        // registration is what lets the Resolver factory resolve rules by concrete type.
        _ = builder.RegisterAssemblyTypes(assembly)
            .Where(t => typeof(IRule).IsAssignableFrom(t))
            .AsImplementedInterfaces()
            .AsSelf();

        // Operations get a new instance per resolve and are externally owned, so the container
        // never disposes them; the code resolving them is responsible.
        _ = builder.RegisterAssemblyTypes(assembly)
            .Where(t => typeof(Operation).IsAssignableFrom(t))
            .AsImplementedInterfaces()
            .AsSelf()
            .ExternallyOwned();

        // Built once, on the first resolve of IResolver. Each list keeps the order of Resolver's
        // type list, and a listed type that does not implement the expected interface fails the
        // cast with InvalidCastException at that point.
        _ = builder.Register(c =>
        {
            List<ILocalRule> localRules = Resolver.LocalRuleTypes.Select(t => (ILocalRule)c.Resolve(t)).ToList();
            List<ICloudRule> cloudRules = Resolver.CloudRuleTypes.Select(t => (ICloudRule)c.Resolve(t)).ToList();
            List<IRuleConflictRule> conflictRules = Resolver.OperationConflictRuleTypes.Select(t => (IRuleConflictRule)c.Resolve(t)).ToList();
            // The logger is given the SourceContext "Resolver" so its entries carry that context.
            ILogger logger = c.Resolve<ILogger>().ForContext("SourceContext", "Resolver");
            DoNothingRule doNothingRule = c.Resolve<DoNothingRule>();
            FixTransferTypeRule fixTransferTypeRule = c.Resolve<FixTransferTypeRule>();

            return new Resolver(localRules, cloudRules, conflictRules, logger, doNothingRule, fixTransferTypeRule);
        }).As<IResolver>().SingleInstance();

        // Registering these after the factory above is fine: the factory only resolves them when
        // IResolver is first requested.
        _ = builder.RegisterType<DoNothingRule>();
        _ = builder.RegisterType<FixTransferTypeRule>();

        _ = builder.RegisterType<AutoFixErrorService>().As<IAutoFixErrorService>().SingleInstance();

        _ = builder.RegisterType<BackupPathMapper>().As<IBackupPathMapper>().SingleInstance();
        _ = builder.RegisterMutable<IBackupScannerService>();

        _ = builder.RegisterType<EnumerationService>().As<IEnumerationService>().SingleInstance();
        _ = builder.RegisterType<BackupFileChangeDetector>().As<IBackupFileChangeDetector>().SingleInstance();
    }

    #region PrivateHelpers

    private static void RegisterMetricServices(ContainerBuilder builder)
    {
        _ = builder.RegisterType<BusinessMetricService>().As<IBusinessMetricService>().SingleInstance();

        // One singleton serves as itself and all its interfaces, so the same object is passed to
        // the Minerva builder as OAuth provider, both verifiers and customer id provider.
        _ = builder.RegisterType<MinervaClientConfigurations>().AsImplementedInterfaces().AsSelf().SingleInstance();
        _ = builder.RegisterType<MetadataProvider>().AsImplementedInterfaces().SingleInstance();
        _ = builder.RegisterType<MetadataConverter>().AsImplementedInterfaces();

        // Being a singleton, this factory, and with it the config copy, runs once, on the first
        // resolve of IAmazonMinerva.
        _ = builder.Register(
         arg =>
         {
             // Copy over a code-defined minerva (metrics) config that asks Minerva to
             // collect our custom metadata when uploading metrics.
             CopyCustomMinervaConfigToDisk();

             IAppInfo appInfo = arg.Resolve<IAppInfo>();
             IAppSettings appConfig = arg.Resolve<IAppSettings>();
             MinervaClientConfigurations minervaClientConfigurations = arg.Resolve<MinervaClientConfigurations>();

             return new AmazonMinervaBuilder()
                 .WithRegion(appConfig.MinervaAwsRegion)
                 .WithBuildType("prod")
                 .WithDeviceType(appInfo.DeviceTypeId)
                 .WithSoftwareVersion(appInfo.Version)
                 .WithOAuthProvider(minervaClientConfigurations)
                 .WithChildProfileVerifier(minervaClientConfigurations)
                 .WithUserControlVerifier(minervaClientConfigurations)
                 .WithNonAnonymousCustomerIdProvider(minervaClientConfigurations)
                 .WithNonAnonymousDeviceId(appInfo.DeviceSerialId)
                 .WithLogFilesDirectory(Constants.MinervaLogsPath)
                 .WithRunInitialUpload(true)
                 .Build();
         })
            .As<IAmazonMinerva>()
            .SingleInstance();

        // New per resolve and not disposed by the container.
        _ = builder.RegisterType<MinervaMetricAggregator>().AsSelf().ExternallyOwned();
        _ = builder.RegisterType<MinervaHealthMetricService>().SingleInstance();
        // The singleton HealthMetricService wraps the singleton MinervaHealthMetricService, and
        // the same instance is returned for HealthMetricService and IHealthMetricService.
        _ = builder.Register(arg =>
        {
            MinervaHealthMetricService minervaService = arg.Resolve<MinervaHealthMetricService>();

            return new HealthMetricService(minervaService);
        }).AsSelf().As<IHealthMetricService>().SingleInstance();
    }

    /// <summary>
    /// Copies a custom config json file with parameters to use when initializing the Minerva client accessible
    /// as an embedded resource and copies it to a directory on the user's disk path that was previously created.
    /// </summary>
    private static void CopyCustomMinervaConfigToDisk()
    {
        if (!Directory.Exists(Constants.MinervaLogsPath))
        {
            _ = Directory.CreateDirectory(Constants.MinervaLogsPath);
        }

        // The name must match the embedded resource's manifest name exactly; otherwise null comes
        // back.
        Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Amazon.CloudDrive.Config.MinervaCustomConfig.json");

        // Without the resource nothing is written. Otherwise the file below is created or
        // overwritten (FileMode.Create) and locked exclusively, and exceptions from opening it are
        // not caught here, so they propagate out of the Minerva factory.
        if(stream == null)
        {
            return;
        }

        using FileStream fileStream = new(
            Path.Combine(Constants.MinervaLogsPath, "customConfiguration"),
            FileMode.Create,
            FileAccess.ReadWrite,
            FileShare.None);

        // A failed copy is swallowed and may leave the file partly written; the Minerva client is
        // still built.
        try
        {
            stream.CopyTo(fileStream);
        }
        catch(Exception)
        {
            return;
        }
    }
    #endregion
}
