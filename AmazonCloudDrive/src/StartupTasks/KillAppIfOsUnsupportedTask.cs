/*
 * Warns the customer and can stop the app at startup when the operating system is older than the
 * configured minimum version. The dialog is shown only when the OS is too old, and its result
 * decides whether to quit.
 */
using Amazon.CloudDrive.UI;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class KillAppIfOsUnsupportedTask : StartupTask
    {
        private readonly IAppSettings _appSettings;
        private readonly IAppShutdown _appShutdown;
        private readonly IDialogService _dialogService;
        private readonly IEnvironment _env;

        public KillAppIfOsUnsupportedTask(IAppShutdown appShutdown, IDialogService dialogService, IAppSettings appSettings, IEnvironment env)
        {
            Check.NotNull(appShutdown, nameof(appShutdown));
            Check.NotNull(dialogService, nameof(dialogService));
            Check.NotNull(appSettings, nameof(appSettings));
            Check.NotNull(env, nameof(env));

            _appShutdown = appShutdown;
            _dialogService = dialogService;
            _appSettings = appSettings;
            _env = env;
        }

        protected override async Task InternalRun(StartupContext startup)
        {
            // The setting is parsed with System.Version, so a malformed string makes the
            // constructor throw before any comparison.
            var minimumSupportedOsVersion = new Version(_appSettings.MinimumSupportedMacVersion);
            if (_env.OSVersion >= minimumSupportedOsVersion)
            {
                return;
            }

            // A true result from the dialog leads to Quit. A false result lets startup continue on
            // the older OS.
            var yes = await ShowWarning(minimumSupportedOsVersion).ConfigureAwait(false);
            if (yes)
            {
                _appShutdown.Quit();
            }
        }

        private async Task<bool> ShowWarning(Version minimumSupportedOsVersion)
        {
            // ToString(2) keeps only major and minor. For example, a minimum of 10.13.6 appears in
            // the message as 10.13.
            var shouldproceed = await _dialogService.ShowWarning(Resources.Strings.clouddrive_desktop_unsupported_osversion_title, string.Format(Resources.Strings.clouddrive_desktop_mac_unsupported_osversion_message, minimumSupportedOsVersion.ToString(2))).ConfigureAwait(false);
            return shouldproceed;
        }
    }
}
