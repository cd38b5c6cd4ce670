/*
 * Startup step that passes the registry's active names to the weblab manager's initialization and
 * hands the resulting task back to the startup sequence as this step's completion.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Weblab;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Loads cached flags for the registry's active names off the calling thread; nothing observes
    /// failures here.
    /// </summary>
    public class InitializeWeblabCacheStartupTask : StartupTask
    {
        private readonly IWeblabManager _weblabManager;
        private readonly IWeblabRegistry _weblabRegistry;

        public InitializeWeblabCacheStartupTask(IWeblabManager weblabManager, IWeblabRegistry weblabRegistry)
        {
            Guard.NotNull(weblabManager, nameof(weblabManager));
            Guard.NotNull(weblabRegistry, nameof(weblabRegistry));

            _weblabManager = weblabManager;
            _weblabRegistry = weblabRegistry;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // The names are read inside the lambda, so they are taken when the pool thread runs,
            // not when this method is called.
            return Task.Run(() => _weblabManager.InitializeWeblabs(_weblabRegistry.ActiveWeblabNames));
        }
    }
}
