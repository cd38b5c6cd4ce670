/*
 * Startup step that resolves the workflow manager type T from Splat's Locator and awaits its Run
 * with the startup context. Whether it runs follows ShouldRunAtStartup for T. An unresolved T is
 * logged as fatal and thrown as NotImplementedException inside the async method, so
 * StartupTask.Run passes it to the crash log.
 */
using Amazon.CloudDrive.Workflow;
using Autofac;
using Splat;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks;

public class WorkflowManagerTask<T> : StartupTask where T : WorkflowManager
{
    public override string Name => typeof (T).Name;

    protected override Task<bool> InternalShouldRun(StartupContext args)
    {
        return Task.FromResult(typeof (T).ShouldRunAtStartup());
    }

    protected override async Task InternalRun(StartupContext args)
    {
        var workflowManager = (WorkflowManager)Locator.Current.GetService(typeof(T));
        if (workflowManager == null)
        {
            var msg = $"The {typeof (T)} was not hooked up in AutoFac.";
            App.Logger.Fatal(msg);
            throw new NotImplementedException(msg);
        }

        await workflowManager.Run(args).ConfigureAwait(false);
    }
}
