/*
 * Registers the drive window's commands and view models with the Autofac container, and sets for
 * each type how instances are shared and who disposes them. A type registered with no lifetime
 * call gets a new instance on each resolve, and the lifetime scope that resolved it owns it. An
 * ExternallyOwned type is also new on each resolve, but the container never disposes it, so
 * whoever resolves it must. A SingleInstance type is built once and shared by every consumer.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.AlbumPicker;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.LseBanner;
using Amazon.CloudDrive.UI.NavigationMenu;
using Amazon.CloudDrive.UI.SyncDeprecationBanner;
using Amazon.CloudDrive.UI.SyncToBackupMigrationBanner;
using Amazon.CloudDrive.UI.UpsellWindow;
using Autofac;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Config
{
	[ExcludeFromCodeCoverage]
	public class DriveWindowModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			// These commands use the default registration: a new instance on each resolve,
			// disposed with the scope that created it if the command is disposable.
			builder.RegisterType<CancelManualUploadsCommand>();
			builder.RegisterType<CancelManualDownloadsCommand>();
			builder.RegisterType<PauseTransferActivityCommand>();
			builder.RegisterType<ResumeTransferActivityCommand>();
			builder.RegisterType<EditSelectedBackupCommand>();
			builder.RegisterType<RevealSelectedBackupCommand>();

			builder.RegisterType<DriveWindowViewModel>().ExternallyOwned();

			builder.RegisterType<RestoreTabViewModel>().ExternallyOwned();

			builder.RegisterType<SyncStatusTabViewModel>().ExternallyOwned();
			builder.RegisterType<BackupScreenViewModel>().ExternallyOwned();

			builder.RegisterType<MenuViewModel>().ExternallyOwned();
			builder.RegisterType<LseBannerViewModel>().ExternallyOwned();
			builder.RegisterType<SyncDeprecationBannerViewModel>().ExternallyOwned();
			builder.RegisterType<SyncToBackupMigrationBannerViewModel>().ExternallyOwned();
			
			builder.RegisterType<RestoreItemsViewModel>().ExternallyOwned();
			builder.RegisterType<SyncItemsViewModel>().ExternallyOwned();
			// Unlike the other item view models, this one is a single container-wide instance, so
			// its state is seen by every view that resolves it and lasts until the container is
			// disposed.
			builder.RegisterType<BackupItemsViewModel>().SingleInstance();
			builder.RegisterType<UploadsViewModel>().ExternallyOwned();
			builder.RegisterType<OneTimeBackupItemsViewModel>().ExternallyOwned();
			builder.RegisterType<ScheduledBackupItemsViewModel>().ExternallyOwned();
			builder.RegisterType<EmptyBackupStateViewModel>().ExternallyOwned();
			builder.RegisterType<ErrorWindowViewModel>().ExternallyOwned();

			// This is also a single shared instance, so every view that resolves it gets the same
			// configuration object.
			builder.RegisterType<BackupConfigurationViewModel>().SingleInstance();
			
			// These pickers and dialogs keep the default lifetime, so their scope disposes them,
			// unlike the ExternallyOwned ones below.
			builder.RegisterType<CloudDrivePickerViewModel>();
			builder.RegisterType<AlbumPickerViewModel>();
			builder.RegisterType<CloudDriveDownloadViewModel>();
			builder.RegisterType<UpsellWindowViewModel>();
			builder.RegisterType<FtueWindowViewModel>().ExternallyOwned();
			builder.RegisterType<FileNameConflictViewModel>().ExternallyOwned();
			builder.RegisterType<FtueFolderListViewModel>();
		}
	}
}
