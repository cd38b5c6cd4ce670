/*
 * Registers commands and services shared across windows. SubscriptionStringHandler can be resolved
 * only through ISubscriptionStringHandler and, like SendLogsCommand, is one shared instance; the
 * other commands are created on each resolve.
 */
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Autofac;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Config
{
	[ExcludeFromCodeCoverage]
	public class SharedUIModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			builder.RegisterType<LaunchCloudDriveLinkCommand>();
			builder.RegisterType<LaunchCloudDriveTermsOfUseLinkCommand>();
			builder.RegisterType<SubscriptionStringHandler>().As<ISubscriptionStringHandler>().SingleInstance();
			builder.RegisterType<SendLogsCommand>().SingleInstance();
			builder.RegisterType<OpenSyncFolderCommand>();
			builder.RegisterType<QuitAppCommand>();
		}
	}
}
