/*
 * Stops every worker matching the startup context's predicate, but only when the startup sequence
 * has already run once before.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Workers;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.Always)]
    public class ClearWorkersTask : StartupTask
    {
        private readonly IWorkersStateMachine _workersStateMachine;

        public ClearWorkersTask(IWorkersStateMachine workersStateMachine)
        {
            Guard.NotNull(workersStateMachine, nameof(workersStateMachine));
            _workersStateMachine = workersStateMachine;
        }

        /// <summary>
        /// Gated on HasRun, so a first startup skips this task even though its frequency is Always.
        /// </summary>
        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            return Task.FromResult(StartupTaskManager.HasRun);
        }

        protected override Task InternalRun(StartupContext args)
        {
            // StopAll runs on a thread-pool thread, so the startup caller does not block while
            // workers stop.
            return Task.Run(() => _workersStateMachine.StopAll(args.ClearWorkersPredicate)).ObserveFaults();
        }
    }
}
