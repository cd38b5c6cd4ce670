/*
 * Prepares backup configuration parameters according to their mode, then hands them to the window
 * queue. In Create mode it takes the folder from the supplied item, or asks for one with a folder
 * dialog. It stops with a warning dialog when the folder strategy returns a warning. Otherwise it
 * fills a fresh backup item, the customer-setting defaults and the external-drive flag. Edit mode
 * only records a metric. AutoConnect fills the same defaults but keeps the supplied item. The
 * parameters object is changed in place and passed to ShowNext, and every early return means no
 * window is queued.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public sealed class ShowBackupConfigurationWindowIntentHandler : AsyncIntentEventHandler<ShowBackupConfigurationWindowIntent>
    {
        private readonly IDriveWindowService _driveWindowService;
        private readonly IAllowedScheduleFolderStrategy _allowedScheduleFolderStrategy;
        private readonly ICustomerSettings _customerSettings;
        private readonly IExternalDriveService _externalDriveService;
        private readonly IWindowQueue<BackupConfigurationParams> _backupConfigWindowQueue;

        public ShowBackupConfigurationWindowIntentHandler(
            IDriveWindowService driveWindowService,
            IExternalDriveService externalDriveService,
            ICustomerSettings customerSettings,
            IAllowedScheduleFolderStrategy allowedScheduleFolderStrategy,
            IWindowQueue<BackupConfigurationParams> backupConfigWindowQueue
        )
        {
            _driveWindowService = driveWindowService;
            _allowedScheduleFolderStrategy = allowedScheduleFolderStrategy;
            _customerSettings = customerSettings;
            _externalDriveService = externalDriveService;
            _backupConfigWindowQueue = backupConfigWindowQueue;
        }

        protected override async Task ExecuteAsync(ShowBackupConfigurationWindowIntent value)
        {
            var backupConfigurationParams = value.BackupConfigurationParams;
            switch (backupConfigurationParams.BackupConfigurationMode)
            {
                case BackupConfigurationMode.Create:
                    // The folder counts as known only when an item exists and its path is
                    // non-empty; a null item or an empty path both lead to the dialog.
                    var backupFolderExists = backupConfigurationParams.BackupItem != null &&
                                             !string.IsNullOrEmpty(backupConfigurationParams.BackupItem.Path);
                    var folderPath = backupFolderExists ? backupConfigurationParams.BackupItem.Path : string.Empty;
                    if (!backupFolderExists)
                    {
                        var selectedFolders = _driveWindowService.ShowModalDialog(ds => ds.ShowFolderSelectionDialog(
                            Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title,
                            backupConfigurationParams.InitialPath));
                        // A null selection ends handling before any metric is recorded or window
                        // queued.
                        if (selectedFolders == null)
                        {
                            return;
                        }

                        // Only the first selected folder is used. An empty list also yields null
                        // here and takes the same ShouldNotHappen branch, with an empty joined
                        // list in the message.
                        folderPath = selectedFolders.FirstOrDefault();
                        if (folderPath == null)
                        {
                            Assume.ShouldNotHappen(
                                $"Folder selection dialog returned a list containing a null path entry : {string.Join(" | ", selectedFolders)} ");
                            return;
                        }
                    }

                    // A non-empty warning means the warning dialog is awaited and handling stops,
                    // so the add-click metric is not recorded.
                    var warningMessage = _allowedScheduleFolderStrategy.GetScheduleFolderWarning(folderPath);
                    if (!string.IsNullOrEmpty(warningMessage))
                    {
                        await _driveWindowService.ShowModalDialog(ds => ds.ShowWarning(
                                Strings.clouddrive_desktop_schedules_restrictedfolder_warningheader,
                                warningMessage))
                            .ConfigureAwait(false);
                        return;
                    }

                    // Counted only after the folder has passed the selection and warning checks.
                    App.AddBusinessMetric(BusinessMetrics.NumOfAddClick, 1L, pageName: "backup");
                    // A new item is built from the path even when one was supplied, so only the
                    // supplied item's Path carries over.
                    backupConfigurationParams.BackupItem = new ScheduledBackupItem(folderPath);
                    backupConfigurationParams.DefaultContentFilter = _customerSettings.ContentFilter;
                    backupConfigurationParams.DefaultBackupItemInterval =
                        new BackupItemInterval(_customerSettings.BackupItemInterval);
                    backupConfigurationParams.DefaultAvoidDuplicates =
                        _customerSettings.EnableDeduplicationForPhotosAndVideos;
                    // A null result from GetDetails is treated as not external.
                    backupConfigurationParams.IsExternal =
                        _externalDriveService.GetDetails(folderPath)?.IsExternal ?? false;

                    break;
                // Edit leaves the parameters exactly as supplied.
                case BackupConfigurationMode.Edit:
                    App.AddBusinessMetric(BusinessMetrics.NumOfEditClick, 1L);
                    break;
                case BackupConfigurationMode.AutoConnect:
                    App.AddBusinessMetric(BusinessMetrics.AutoConnectBackup, 1L);
                    // Same defaults as Create, but the supplied BackupItem is kept rather than
                    // replaced.
                    backupConfigurationParams.DefaultContentFilter = _customerSettings.ContentFilter;
                    backupConfigurationParams.DefaultBackupItemInterval =
                        new BackupItemInterval(_customerSettings.BackupItemInterval);
                    backupConfigurationParams.DefaultAvoidDuplicates =
                        _customerSettings.EnableDeduplicationForPhotosAndVideos;
                    // A null item short-circuits to false before GetDetails is called.
                    backupConfigurationParams.IsExternal =
                        backupConfigurationParams.BackupItem != null &&
                        (_externalDriveService.GetDetails(backupConfigurationParams.BackupItem.Path)?.IsExternal ??
                         false);
                    break;
                default:
                    // Any mode value other than the three handled ones throws instead of queueing
                    // a window.
                    throw new System.ArgumentOutOfRangeException(
                        $"Unrecognized Configuration Type: {backupConfigurationParams.BackupConfigurationMode}");
            }

            // Reached only after a Create, Edit or AutoConnect branch completes without returning.
            await _backupConfigWindowQueue.ShowNext(backupConfigurationParams).ConfigureAwait(false);
        }
    }
}
