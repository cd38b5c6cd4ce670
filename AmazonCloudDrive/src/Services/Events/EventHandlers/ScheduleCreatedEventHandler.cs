/*
 * Shows the backup-started toast with the backup-created message whenever a schedule change of
 * type Create arrives; updates, deletions and any other change types are ignored.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class ScheduleCreatedEventHandler : CloudDriveEventHandler<ScheduleChangedEvent>
    {
        private readonly IDriveWindowService _driveWindowService;

        public ScheduleCreatedEventHandler(IDriveWindowService driveWindowService)
        {
            _driveWindowService = driveWindowService;
        }

        public override void OnNext(ScheduleChangedEvent value)
        {
            // at the moment we only want to show for new schedules
            if (value.ScheduleChangeType != ScheduleChangeType.Create)
            {
                return;
            }

            // Passes true as the toast's second argument, where the drop path in BaseOption passes
            // false.
            _driveWindowService.ShowBackupStartedToast(Strings.clouddrive_desktop_hometab_uploadstarted_backupcreatedmessage, true);
        }
    }
}
