/*
 * A startup task whose run returns an already completed task and does nothing.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class InstallAutoplayTask : StartupTask
    {
        protected override Task InternalRun(StartupContext startupContext)
        {
            return Task.FromResult(true);
        }
    }
}
