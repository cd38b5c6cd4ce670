using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Shows the local folder of the backup selected in the list.
    /// </summary>
    public class RevealSelectedBackupCommand : CommandBase
    {
        private readonly ScheduledBackupItemsViewModel _viewModel;
        private readonly IEventService _eventService;

        public RevealSelectedBackupCommand(ScheduledBackupItemsViewModel viewModel, IEventService eventService)
        {
            _viewModel = viewModel;
            _eventService = eventService;
        }

        public override bool CanExecute(object parameter) => _viewModel.SelectedBackup != null;

        public override void Execute(object parameter)
        {
            _eventService.Publish(new ShowFolderIntent(_viewModel.SelectedBackup.Path, BusinessMetrics.OverflowMenuClick));
        }
    }
}
