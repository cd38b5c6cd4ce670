/*
 * Registers the five diagnostic uploader types with Autofac so they resolve as their own concrete
 * types. No lifetime is set, so each resolution gets a new instance under Autofac's default.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics;
using Amazon.Diagnostics.Spectator.Shared;
using Autofac;
using Serilog;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    internal class AmazonDiagnosticsSpectatorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<CrashReportUploader>().AsSelf();
            builder.RegisterType<KindleLogFormat10Uploader>().AsSelf();
            builder.RegisterType<BusinessMetricUploader>().AsSelf();
            builder.RegisterType<LogUploader>().AsSelf();
            builder.RegisterType<XrayReportUploader>().AsSelf();
        }
    }
}
