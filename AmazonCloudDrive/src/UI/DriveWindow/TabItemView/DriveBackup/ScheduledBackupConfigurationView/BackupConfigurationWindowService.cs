/*
 * Presents the backup configuration screen as a sheet on the drive window. On each show, the view
 * model is reused or created once through a late-bound factory. Its configuration is loaded for
 * the given parameters, and the calling thread blocks until that finishes. A fresh view controller
 * is then built and its view placed in a window that is created on the first show and reused
 * afterwards. A will-close observer is registered on that window. When it fires, the observer is
 * removed, the sheet is ended and the base close handling runs.
 */
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Autofac.Features.AttributeFilters;
using AppKit;
using Foundation;
using NullGuard;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.ScheduledBackupConfigurationView
{
    public class BackupConfigurationWindowService : AsyncWindowServiceBase<BackupConfigurationParams, BackupConfigurationViewModel>, IBackupConfigurationWindowService
    {
        /// <summary>
        /// Invoked only when no view model exists yet; later shows keep the first instance.
        /// </summary>
        private readonly LateBound<BackupConfigurationViewModel> _backupConfigurationViewModel;
        private readonly IAllowedScheduleFolderStrategy _allowedFolderStrategy;
        private readonly IDriveWindowController _driveWindowController;
        /// <summary>
        /// Each show registers a new observer, and its token is removed in OnWindowCloseHandler.
        /// </summary>
        private NSObject _windowCloseToken;

        public BackupConfigurationWindowService(IDriveWindowController driveWindowController, IDialogService dialogService, IEventService eventService, LateBound<BackupConfigurationViewModel> backupConfigurationViewModel, IAllowedScheduleFolderStrategy allowedFolderStrategy)
            : base(dialogService, eventService)
        {
            if (null == driveWindowController)
                throw new System.ArgumentNullException(nameof(driveWindowController));

            if (null == dialogService)
                throw new System.ArgumentNullException(nameof(dialogService));

            if (null == eventService)
                throw new System.ArgumentNullException(nameof(eventService));

            if (null == backupConfigurationViewModel)
                throw new System.ArgumentNullException(nameof(backupConfigurationViewModel));

            if (null == allowedFolderStrategy)
                throw new System.ArgumentNullException(nameof(allowedFolderStrategy));

            _driveWindowController = driveWindowController;
            _backupConfigurationViewModel = backupConfigurationViewModel;
            _allowedFolderStrategy = allowedFolderStrategy;
        }

        /// <summary>
        /// Tag string this service supplies to its async window base class.
        /// </summary>
        [return: AllowNull]
        protected override string EventTag => "BackupConfig";

        protected override void InternalClose() 
            => WindowController?.Close();

        protected override void InternalShow(BackupConfigurationParams param)
        {
            ViewModel = ViewModel ?? _backupConfigurationViewModel.Invoke();

            // Runs the load on the thread pool and waits, so the view controller below is
            // constructed only after the configuration has loaded.
            Task.Run(() => ViewModel?.LoadConfiguration(param)).Wait();

            ViewController = new BackupConfigurationViewController(
                ViewModel,
                DialogService,
                _allowedFolderStrategy,
                EventService);

            // The window is built only once; later shows keep the first window and place the view
            // of the new view controller, which is created each time, in it.
            if (WindowController == null)
            {
                WindowController = new NSWindowController
                {
                    Window = new NSWindow
                    {
                        ContentView = ViewController.View,
                        StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable,
                        PreventsApplicationTerminationWhenModal = false
                    }
                };
            }
            else
            {
                WindowController.Window.ContentView = ViewController.View;
            }

            App.AddHealthMetric(HealthMetrics.WindowOpened.BackupConfig);
            // Limited to this one window, so other windows closing do not trigger the handler.
            _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(
                NSWindow.WillCloseNotification,
                OnWindowCloseHandler,
                WindowController.Window
            );

            // Attaches the window as a sheet to the drive window rather than showing it on its
            // own.
            _driveWindowController.BeginSheet(WindowController.Window);
        }

        protected override void OnWindowCloseHandler([AllowNull] NSNotification notification)
        {
            notification?.Dispose();
            // Removed first, so a later show can register its own observer without this one also
            // firing.
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);

            var window = WindowController?.Window;
            if (window != null)
            {
                // Ends the sheet through its parent, if the window is still attached as a sheet.
                window.SheetParent?.EndSheet(window);
            }

            base.OnWindowCloseHandler(notification);
        }
    }
}
