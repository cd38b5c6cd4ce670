/*
 * Publishes an intent to open the backup configuration window on the selected backup. The command
 * is available only while the view model has a selection.
 */
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Opens the configuration window on the selected backup, in edit mode: the destination can
    /// change, the source folder cannot.
    /// </summary>
    public class EditSelectedBackupCommand : CommandBase
    {
        readonly ScheduledBackupItemsViewModel _viewModel;
        readonly IEventService _eventService;

        public EditSelectedBackupCommand(ScheduledBackupItemsViewModel viewModel, IEventService eventService)
        {
            _viewModel = viewModel;
            _eventService = eventService;
        }

        /// <summary>
        /// Reads the selection each time it is asked. Bound controls refresh only when
        /// CanExecuteChanged is raised.
        /// </summary>
        public override bool CanExecute(object parameter) => _viewModel.SelectedBackup != null;

        public override void Execute(object parameter)
        {
            // The command only publishes the intent; whatever handles
            // ShowBackupConfigurationWindowIntent opens the window with these parameters.
            _eventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
            {
                BackupConfigurationMode = BackupConfigurationMode.Edit,
                BackupItem = _viewModel.SelectedBackup,
                CanChangeSource = false,
                CanChangeDestination = true
            }));
        }
    }
}
