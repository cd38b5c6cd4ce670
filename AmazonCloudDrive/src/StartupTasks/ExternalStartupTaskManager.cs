/*
 * Runs a fixed list of startup tasks one after another on a thread-pool thread. Each type is
 * resolved from the service locator and run only if its ShouldRun check returns true. The returned
 * task completes after the last one finishes.
 */
using System.Threading.Tasks;
using System;

namespace Amazon.CloudDrive.StartupTasks
{
    public static class ExternalStartupTaskManager
    {
        private static readonly Type[] Tasks =
        {
            typeof(NetworkAvailabilityTask),
            typeof(UploadArgStartupTask),
            typeof(ShowSyncFolderStartupTask),
            typeof(ShowDriveWindowStartupTask),
            typeof(ShowSyncStatusWindowStartupTask),
            typeof(ShowReleaseNotesWindowTask),
        };

        public static Task Run(StartupContext args)
        {
            Check.NotNull(args, nameof(args));
            return Task.Run(async () =>
            {
                foreach (var taskType in Tasks)
                {
                    App.Logger.Information("running {0}", taskType);

                    // A type the locator cannot supply is logged as fatal and throws. This faults
                    // the returned task and skips every later entry in the list.
                    var task = (IStartupTask)Locator.Current.GetService(taskType);
                    if (task == null)
                    {
                        var error = $"The type {taskType.Name} was not hooked up in AutoFac.";
                        App.Logger.Fatal(error);
                        throw new NotImplementedException(error);
                    }

                    var shouldRun = await task.ShouldRun(args).ConfigureAwait(false);
                    if (shouldRun)
                    {
                        await task.Run(args).ConfigureAwait(false);
                    }
                }
            });
        }
    }
}
