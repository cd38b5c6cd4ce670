/*
 * Pauses every transfer worker at the user's request and shows an all-activity-paused toast if the
 * aggregated worker state is Paused afterwards. PauseAll runs on a pool thread and is awaited
 * through ObserveFaults. Because of ConfigureAwait(false), the state check and the toast may run
 * off the calling thread.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.Commands
{
    public class PauseTransferActivityCommand : CommandBase
    {
        readonly IDriveWindowService _driveWindowService;
        readonly IWorkersStateMachine _workersStateMachine;
        /// <summary>
        /// Whoever creates the command can set Metric to tag the click with a different business
        /// metric; it defaults to StatusClick.
        /// </summary>
        public BusinessMetrics Metric { get; set; } = BusinessMetrics.StatusClick;

        public PauseTransferActivityCommand(IDriveWindowService driveWindowService, IWorkersStateMachine workersStateMachine)
        {
            _driveWindowService = driveWindowService;
            _workersStateMachine = workersStateMachine;
        }

        public override async void Execute(object parameter)
        {
            // The parameter is an optional context string. Any other value becomes null and is
            // still passed to the metric.
            var uploadContext = parameter as string;

            App.AddBusinessMetric(Metric, 1, "Pause", uploadContext);
            App.AddBusinessMetric(BusinessMetrics.PauseAll, 1);

            await Task.Run(() => _workersStateMachine.PauseAll(PauseSource.UserPaused)).ObserveFaults().ConfigureAwait(false);

            // The toast depends on GlobalState after PauseAll returns, not on the pause call
            // itself, so no toast appears unless the aggregated state reads Paused.
            if (_workersStateMachine.GlobalState == AggregatedWorkerState.Paused)
            {
                _driveWindowService.ShowGlobalToggleToast(Strings.clouddrive_desktop_globaltoggle_all_activity_paused);
            }
        }
    }
}
