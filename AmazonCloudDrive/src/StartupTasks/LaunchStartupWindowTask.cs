/*
 * Shows the startup window on a first startup run when the app was just installed, the login
 * window was shown, or the startup source is not one of the listed passive sources.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.StartupWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.FirstTime)]
    public class LaunchStartupWindowTask : StartupTask
    {
        private readonly IStartupWindowService _startupWindowService;

        public LaunchStartupWindowTask(IStartupWindowService startupWindowService)
        {
            Guard.NotNull(startupWindowService, nameof(startupWindowService));

            _startupWindowService = startupWindowService;
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            // Any one condition is enough; for example, StartupSource Updated with no login window
            // shown gives false, so the window is not shown.
            return Task.FromResult(args.StartupSource == AppStartupFlags.Installed
				|| args.CustomerWasShownLoginWindow
                || ShouldLaunchStartupWindow(args));
        }

        protected override Task InternalRun(StartupContext args)
        {
            _startupWindowService.Show();
            return Task.FromResult(true);
        }

        /// <summary>
        /// True for any StartupSource other than the six listed, so a new passive source has to be
        /// added here to suppress the window.
        /// </summary>
        private bool ShouldLaunchStartupWindow(StartupContext args)
        {
            //special cases where we don't need custom startup
            return args.StartupSource != AppStartupFlags.Updated
                && args.StartupSource != AppStartupFlags.AutoStart
                && args.StartupSource != AppStartupFlags.Restart
                && args.StartupSource != AppStartupFlags.AutoPlay
                && args.StartupSource != AppStartupFlags.TrayActive
                && args.StartupSource != AppStartupFlags.TrayInactive;
        }
    }
}
