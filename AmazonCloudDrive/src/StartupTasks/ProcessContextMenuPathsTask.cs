/*
 * Startup step that connects the context-menu path stream to the helper, so each path the stream
 * emits is passed to AddBackup, while the step itself finishes at once.
 */
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ProcessContextMenuPathsTask : StartupTask
    {
        private readonly IContextMenuPaths _contextMenuPaths;
        private readonly ContextMenuHelper _contextMenuHelper;

        public ProcessContextMenuPathsTask(IContextMenuPaths contextMenuPaths, ContextMenuHelper contextMenuHelper)
        {
            Guard.NotNull(contextMenuPaths, nameof(contextMenuPaths));
            Guard.NotNull(contextMenuHelper, nameof(contextMenuHelper));

            _contextMenuPaths = contextMenuPaths;
            _contextMenuHelper = contextMenuHelper;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // The subscription is kept for the app's lifetime and is never disposed; each path
            // pushed later queues a backup.
            _contextMenuPaths.PathsToBackup.Subscribe(path => _contextMenuHelper.AddBackup(path));
            // Returns a completed task right after subscribing, so the startup sequence does not
            // wait for any path to arrive.
            return Task.FromResult(true);
        }
    }
}
