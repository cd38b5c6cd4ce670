/*
 * Publishes a ShowFolderIntent with the selected backup's path, tagged with the overflow-menu
 * click metric, so a listener can show that folder.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Shows the selected backup's local folder in Finder.
    /// </summary>
    public class RevealSelectedBackupCommand : CommandBase
    {
        readonly ScheduledBackupItemsViewModel _viewModel;
        readonly IEventService _eventService;

        public RevealSelectedBackupCommand(ScheduledBackupItemsViewModel viewModel, IEventService eventService)
        {
            _viewModel = viewModel;
            _eventService = eventService;
        }

        /// <summary>
        /// Execute reads SelectedBackup.Path without a check, so it relies on callers honouring
        /// this first.
        /// </summary>
        public override bool CanExecute(object parameter) => _viewModel.SelectedBackup != null;

        public override void Execute(object parameter) =>
            _eventService.Publish(new ShowFolderIntent(_viewModel.SelectedBackup.Path, BusinessMetrics.OverflowMenuClick));
    }
}
