/*
 * Pauses every scheduled backup at the user's request. It records a status-click metric tagged
 * "PauseAll", then interrupts the backup uploader worker through the worker state machine with a
 * user-paused source. The schedules are marked paused inside the callback handed to that
 * interruption.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.UI.IntentHandlers;

public sealed class PauseAllBackupsIntentHandler : AsyncIntentEventHandler<PauseAllBackupsIntent>
{
    private readonly IWorkersStateMachine _wsm;
    private readonly ISchedulesManager _schedulesManager;

    public PauseAllBackupsIntentHandler(IWorkersStateMachine wsm, ISchedulesManager schedulesManager)
    {
        _wsm = wsm;
        _schedulesManager = schedulesManager;
    }

    protected override async Task ExecuteAsync(PauseAllBackupsIntent value)
    {
        App.AddBusinessMetric(
            eventName: BusinessMetrics.StatusClick,
            eventCount: 1,
            eventTag: "PauseAll",
            pageName: "ScheduledBackup");
        // The pause flag is set inside the Interrupt callback rather than after the await. This
        // ties the schedule update to the worker interruption instead of leaving it as a separate
        // step.
        await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused, () =>
        {
            _schedulesManager.UpdateSchedulesPauseState(true);
        }).ConfigureAwait(false);
    }
}
