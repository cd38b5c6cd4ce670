/*
 * Refreshes every cached weblab value from the service on a thread-pool thread; the returned task
 * completes when that update ends, and an exception from it faults that task.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Weblab;

namespace Amazon.CloudDrive.StartupTasks
{
    public class UpdateWeblabCacheStartupTask : StartupTask
    {
        private readonly IWeblabManager _weblabManager;

        public UpdateWeblabCacheStartupTask(IWeblabManager weblabManager)
        {
            Guard.NotNull(weblabManager, nameof(weblabManager));

            _weblabManager = weblabManager;
        }

        protected override Task InternalRun(StartupContext args)
        {
            return Task.Run(() => _weblabManager.UpdateAllCacheFromService());
        }
    }
}
