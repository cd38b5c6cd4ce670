/*
 * Startup step whose only requirement is a non-null IAppState in its constructor; its run does
 * nothing and completes immediately.
 */
using Amazon.CloudDrive.Infrastructure.State;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks;

public sealed class StartAppStateMachineTask : StartupTask
{
    public StartAppStateMachineTask(IAppState appState)
    {
        _ = appState ?? throw new ArgumentNullException(nameof(appState));
    }

    protected override Task InternalRun(StartupContext args)
    {
        return Task.CompletedTask;
    }
}
