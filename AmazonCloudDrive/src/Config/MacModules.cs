/*
 * Five Autofac modules register the Mac-side services: the campaign window, file and folder
 * helpers, login and onboarding, preferences with app startup, restart and shutdown, and the main
 * UI windows. Window services are single instances, often exposed under several interfaces from
 * one registration so that every interface reaches the same object. Only services also exposed as
 * IWindowServiceBase are returned when all IWindowServiceBase registrations are resolved together;
 * the others are left out. View models and small helpers keep the default lifetime and are created
 * anew on each resolve.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.Url;
using Amazon.CloudDrive.Infrastructure.Url.Handlers;
using Amazon.CloudDrive.Login;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.IconOverlays;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.ActivityWindow;
using Amazon.CloudDrive.UI.AutoConnectWindow;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using Amazon.CloudDrive.UI.CampaignWindow;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.ScheduledBackupConfigurationView;
using Amazon.CloudDrive.UI.ErrorWindow;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Amazon.CloudDrive.UI.Preferences.Commands;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using Amazon.CloudDrive.UI.SelectiveSync;
using Amazon.CloudDrive.UI.StartupWindow;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.UI.UpsellWindow;
using Autofac;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Config
{
    /// <summary>
    /// Campaign window service shared app-wide; its view model is created anew on each resolve.
    /// </summary>
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    public class MacCampaignModule : Module
    {
        [UsedImplicitly]
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<CampaignWindowService>()
                .As<ICampaignWindowService>()
                .SingleInstance();

            builder.RegisterType<CampaignViewModel>()
                .AsSelf();
        }
    }
    /// <summary>
    /// Registers file and folder helpers. The filter, photo library service and sync folder are
    /// created per resolve, while the folder manager, hardware watcher factory and zip helper are
    /// shared singletons.
    /// </summary>
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    internal class HelperModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<FileFilter>()
                .As<IFileSystemFilter>();
            
            builder.RegisterType<PhotoLibraryService>()
                .As<IPhotoLibraryService>();

            // Also exposed as itself so callers needing Mac-specific members get the same
            // singleton as IFolderManager users.
            builder.RegisterType<MacFolderManager>()
                .As<IFolderManager>()
                .AsSelf()
                .SingleInstance();


            builder
                .RegisterType<AppSyncFolder>()
                .As<IAppSyncFolder>();

            // Single instance, so every caller gets its watchers from the same factory.
            builder
                .RegisterType<ObservableHardwareChangeWatcherFactory>()
                .As<IObservableHardwareChangeWatcherFactory>()
                .SingleInstance();

            // Exposed only as IZipFile, so callers cannot resolve ZipHelper by its own type.
            builder
                .RegisterType<ZipHelper>()
                .As<IZipFile>()
                .SingleInstance();

            base.Load(builder);
        }
    }

    /// <summary>
    /// Registers the onboarding window service, the Mac login task and the login window controller.
    /// </summary>
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    internal class MacLoginAndOnboardingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // One shared instance serves all three interfaces, so enumerating IWindowServiceBase
            // includes the onboarding window.
            builder.RegisterType<OnboardingWindowService>()
                .As<IOnboardingWindowService>()
                .As<IWindowService>()
                .As<IWindowServiceBase>()
                .SingleInstance();

            // Anyone resolving LoginTask gets a MacLoginTask, new on each resolve; Autofac accepts
            // this only because MacLoginTask is assignable to LoginTask.
            builder.RegisterType<MacLoginTask>()
                .As<LoginTask>();

            // Externally owned: the container will not dispose the controller, so whoever resolves
            // it must release it.
            builder.RegisterType<LoginWindowController>()
                .ExternallyOwned();
        }
    }

    /// <summary>
    /// Despite its name, this is a container module: it registers the preferences window along with
    /// the app startup, restart, shutdown and dialog services.
    /// </summary>
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    public class MacPreferencesModel : Module
    {
        [UsedImplicitly]
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);


            // The same singleton answers as both the preferences window service and its
            // controller.
            builder.RegisterType<PreferencesWindowService>()
                .As<IPreferencesWindowService>()
                .As<IPreferenceWindowController>()
                .As<IWindowServiceBase>()
                .SingleInstance();
         
            // No As clause, so it resolves only as its own concrete type.
            builder.RegisterType<LaunchPreferencesWindowCommand>();

            
            
            // These four keep the default lifetime, so each resolve builds a new object and
            // nothing they hold is shared between consumers.
            builder.RegisterType<AppStartup>()
                .As<IAppStartup>();

            builder.RegisterType<AppRestart>()
                .As<IAppRestart>();

            builder.RegisterType<AppShutdown>()
                .As<IAppShutdown>();

            builder.RegisterType<DialogService>().As<IDialogService>();
        }
    }

    /// <summary>
    /// Registers the window manager, the Rx scheduler, the main window services and their view
    /// models.
    /// </summary>
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    public class MacUiModule : Module
    {
#pragma warning disable NullGuard
        [UsedImplicitly]
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // The interface and the concrete type share one singleton window manager.
            builder
                .RegisterType<WindowManager>()
                .As<IWindowManager>()
                .AsSelf()
                .SingleInstance();

            // Resolves Rx's default scheduler, which runs work on the thread pool rather than the
            // UI thread.
            builder
                .Register(c => System.Reactive.Concurrency.Scheduler.Default)
                .As<System.Reactive.Concurrency.IScheduler>();

            // One instance behind six interfaces, so the drive window state is shared by window
            // callers and by ICloudNodeProvider users alike.
            builder.RegisterType<DriveWindowService>()
                .As<IDriveWindowService>()
                .As<IDriveWindowController>()
                .As<IAsyncWindowService<DriveWindowParams>>()
                .As<IWindowServiceBase>()
                .As<ICloudNodeProvider>()
                .SingleInstance();

            // Release notes and About are also registered as IWindowServiceBase, so code that
            // enumerates window services reaches them.
            builder.RegisterType<ReleaseNotesWindowService>()
                .As<IReleaseNotesWindowService>()
                .As<IWindowServiceBase>()
                .SingleInstance();

            builder.RegisterType<AboutWindowService>()
                .As<IAboutWindowService>()
                .As<IWindowServiceBase>()
                .SingleInstance();

            // Not registered as IWindowServiceBase, so it is left out when all window services are
            // enumerated.
            builder.RegisterType<SelectiveSyncWindowService>()
                .As<ISelectiveSyncWindowService>()
                .SingleInstance();

            // The diagnostics window service is shared, but DiagnosticViewModel below is
            // transient, so each resolve yields a fresh view model.
            builder.RegisterType<DiagnosticsWindowService>()
                .As<IDiagnosticsWindowService>()
                .SingleInstance();

            builder.RegisterType<DiagnosticViewModel>()
                .AsSelf();

            // Callers asking for IAsyncWindowService with BackupConfigurationParams get this same
            // singleton; the type argument selects the service.
            builder.RegisterType<BackupConfigurationWindowService>()
                .As<IBackupConfigurationWindowService>()
                .As<IAsyncWindowService<BackupConfigurationParams>>()
                .SingleInstance();

            // Reachable only through its generic async interface.
            builder.RegisterType<FileNameConflictWindowService>()
                .As<IAsyncWindowService<FileNameConflictWindowParams>>()
                .SingleInstance();

            // AutoConnect answers both to its own interface and to the async service keyed by
            // DriveDetails.
            builder.RegisterType<AutoConnectWindowService>()
                .As<IAutoConnectWindowService>()
                .As<IAsyncWindowService<DriveDetails>>()
                .SingleInstance();

            // The startup and activity windows are not IWindowServiceBase, so enumerating window
            // services skips them.
            builder.RegisterType<StartupWindowService>()
                .As<IStartupWindowService>()
                .SingleInstance();

            builder.RegisterType<ActivityWindowService>()
                .As<IActivityWindowService>()
                .SingleInstance();

            // Default lifetime; each resolve gets a new BindingOperations.
            builder.RegisterType<BindingOperations>()
                .As<IBindingOperations>();

            // The status popup is reachable by interface or by concrete type, both giving the same
            // instance, and it is not among the enumerated window services.
            builder
                .RegisterType<StatusPopupWindowService>()
                .As<IStatusPopupWindowService>()
                .AsSelf()
                .SingleInstance();

            // Upsell, FTUE and error window services each answer to their interface, their
            // concrete type and IWindowServiceBase, all through one singleton.
            builder
                .RegisterType<UpsellWindowService>()
                .As<IUpsellWindowService>()
                .AsSelf()
                .As<IWindowServiceBase>()
                .SingleInstance();

            builder
                .RegisterType<FtueWindowService>()
                .As<IFtueWindowService>()
                .AsSelf()
                .As<IWindowServiceBase>()
                .SingleInstance();

            // ErrorWindowService is exposed as IBackupErrorWindowService; no IErrorWindowService
            // is registered here.
            builder.RegisterType<ErrorWindowService>()
                .As<IBackupErrorWindowService>()
                .AsSelf()
                .As<IWindowServiceBase>()
                .SingleInstance();

            // The window services above create these anew for each window they open.
            builder.RegisterType<UpsellWindowViewModel>().AsSelf();
            builder.RegisterType<FtueWindowViewModel>().AsSelf();
            builder.RegisterType<FtueFolderListViewModel>().AsSelf();
            builder.RegisterType<ErrorWindowViewModel>().AsSelf();

            // Registered only as its concrete type, as a single shared instance.
            builder.RegisterType<AddBackupFromMacContextMenu>()
                          .SingleInstance();
        }
    }
}
