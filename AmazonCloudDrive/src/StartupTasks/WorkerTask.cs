/*
 * Startup step that adds the worker type TWorker to the IWorkersStateMachine and starts it,
 * awaiting AddAndStart. Whether it runs depends on ShouldRunAtStartup for TWorker itself rather
 * than for this generic wrapper, and it is logged under the worker's name.
 */
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Workers;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks;

public class WorkerTask<TWorker> : StartupTask where TWorker : class, IWorker
{
    private readonly IWorkersStateMachine _workersStateMachine;
    public WorkerTask(IWorkersStateMachine workersStateMachine)
    {
        _workersStateMachine = workersStateMachine ?? throw new ArgumentNullException(nameof(workersStateMachine));
    }

    public override string Name => typeof(TWorker).Name;

    protected override Task<bool> InternalShouldRun(StartupContext args)
    {
        return Task.FromResult(typeof (TWorker).ShouldRunAtStartup());
    }

    protected override async Task InternalRun(StartupContext args)
    {
        await _workersStateMachine.AddAndStart<TWorker>()
            .ConfigureAwait(false);
    }
}
