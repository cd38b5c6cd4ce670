/*
 * Registers the status popup's view models, its notification commands and the popup notification
 * center.
 */
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.UI.StatusPopup;
using Autofac;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.UI.Commands;

namespace Amazon.CloudDrive.Config
{
	[ExcludeFromCodeCoverage]
	public class StatusPopupWindowModule: Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			builder.RegisterType<ExecuteNotificationIntentCommand>().SingleInstance();
			builder.RegisterType<DismissNotificationCommand>().SingleInstance();

			// Row view models are created on each resolve, so each row gets its own instance. The
			// popup view model is also new on each resolve, but it is ExternallyOwned, which
			// leaves its disposal to the caller.
			builder.RegisterType<BackupStateRowViewModel>().AsSelf();
			builder.RegisterType<DownloadStateRowViewModel>().AsSelf();
			builder.RegisterType<SyncStateRowViewModel>().AsSelf();
			builder.RegisterType<StatusPopupViewModel>().AsSelf().ExternallyOwned();

			builder.RegisterType<PopupNotificationCenter>().As<IPopupNotificationCenter>().SingleInstance();
		}
	}
}
