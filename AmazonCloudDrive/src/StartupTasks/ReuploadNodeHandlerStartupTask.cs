/*
 * Hooks the injected reupload handler up at startup by calling its Subscribe once when the task
 * runs.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ReuploadNodeHandlerStartupTask : StartupTask
    {
        private readonly ReuploadNodeHandler _reuploadHandler;

        public ReuploadNodeHandlerStartupTask(ReuploadNodeHandler reuploadHandler)
        {
            Check.NotNull(reuploadHandler, nameof(reuploadHandler));
            _reuploadHandler = reuploadHandler;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // Subscribing here connects the handler at startup; the task itself finishes
            // synchronously.
            _reuploadHandler.Subscribe();

            // Returns an already completed task, so startup does not wait on the handler.
            return Task.FromResult(true);
        }
    }
}
