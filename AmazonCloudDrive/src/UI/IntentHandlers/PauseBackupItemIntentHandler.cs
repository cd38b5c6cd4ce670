/*
 * Pauses one scheduled backup at the user's request. The handler quietly ignores an intent whose
 * item is null, is not a scheduled backup, has an empty schedule id, or yields no schedule record.
 * Otherwise it interrupts the backup uploader worker through the workers state machine with a
 * user-paused source. The schedule's pause flag is set inside that interrupt's callback.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Autofac;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    [UsedImplicitly]
    public class PauseBackupItemIntentHandler : AsyncIntentEventHandler<PauseBackupItemIntent>
    {
        private readonly IWorkersStateMachine _wsm;
        private readonly ISchedulesManager _schedulesManager;

        public PauseBackupItemIntentHandler(IWorkersStateMachine wsm, ISchedulesManager schedulesManager)
        {
            _wsm = wsm ?? throw new ArgumentNullException(nameof(wsm));
            _schedulesManager = schedulesManager ?? throw new ArgumentNullException(nameof(schedulesManager));
        }

        protected override async Task ExecuteAsync(PauseBackupItemIntent value)
        {
            if (value.Item == null)
                return;

            // This handler requires a non-empty ScheduleId, a check the resume handler does not
            // make.
            if (!value.Item.IsScheduledBackup || value.Item is not ScheduledBackupItem scheduledBackupItem || string.IsNullOrEmpty(scheduledBackupItem.ScheduleId)) 
                return;

            // The empty property pattern fails only on null, so a null record ends the call.
            if (scheduledBackupItem.ToScheduleRecord() is not { } record)
                return;

            // Update Backup Uploader work state:
            await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused, () =>
            {
                // The pause update is given to Interrupt as a delegate, so it runs as part of the
                // interrupt instead of as a separate step.
                _schedulesManager.UpdateSchedulePauseState(record, true);
            }).ConfigureAwait(false);
        }
    }
}
