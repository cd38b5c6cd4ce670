/*
 * Decides whether this device may update, starts the update through the updater with a command
 * line built for the stub installer, and shows a dialog when an update fails. Eligibility compares
 * a number derived from the device serial against the settings' dial-up value. The installer
 * arguments depend on the chosen mode and on whether the drive window is open. The failure dialog
 * opens the download link if the user picks its positive action, and health metrics record each
 * outcome.
 */
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.Diagnostics;
using Serilog.Events;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Settings
{
    public class AppUpdateService : IAppUpdateService
    {
        private readonly IAppUpdater _appUpdater;
        private readonly IAppInfo _appInfo;
        private readonly IDialogService _dialogService;
        private readonly ICloudDriveWebNavigator _nav;
        private readonly IDriveWindowService _driveWindowService;

        /// <summary>
        /// Flags for the stub installer: GetUpdateModeArgument picks one of the first two, and
        /// UpdateApp adds the third only while the drive window is open.
        /// </summary>
        private const string StubInstallerQuietMode = "--quiet";
        private const string StubInstallerUnattendedMode = "--unattended";
        private const string StubInstallerShowStatusWindow = "--show-status-window";

        public AppUpdateService(IAppUpdater appUpdater, IAppInfo appInfo, ICloudDriveWebNavigator nav, IDriveWindowService driveWindowService, IDialogService dialogService)
        {
            Guard.NotNull(appUpdater, nameof(appUpdater));
            Guard.NotNull(appInfo, nameof(appInfo));
            Guard.NotNull(nav, nameof(nav));
            Guard.NotNull(driveWindowService, nameof(driveWindowService));
            Guard.NotNull(dialogService, nameof(dialogService));

            _appUpdater = appUpdater;
            _appInfo = appInfo;
            _nav = nav;
            _dialogService = dialogService;
            _driveWindowService = driveWindowService;
        }

        /// <summary>
        /// The device is eligible only when the number derived from its serial is strictly below
        /// settings.DialUpValue. For example, a derived 40 passes with DialUpValue 50 but fails
        /// with 40, so raising DialUpValue admits more devices. A metric is recorded either way.
        /// </summary>
        public bool IsCustomerEligibleForUpdate(IUpdateSettings settings)
        {
            Guard.NotNull(settings, nameof(settings));
            var serial = _appInfo.DeviceSerialId;
            var valueFromSerial = serial.ToDialupValue();
            var isEligible = valueFromSerial < settings.DialUpValue;
            App.AddHealthMetric(isEligible ? HealthMetrics.Updater.CustomerEligible : HealthMetrics.Updater.CustomerIneligible);
            return isEligible;
        }

        private string GetUpdateModeArgument(StubInstallerMode mode)
        {
            // Only Quiet and Unattended map to a flag. Any other mode throws
            // NotSupportedException, which stops UpdateApp before the updater is called.
            return mode switch
            {
                StubInstallerMode.Quiet => StubInstallerQuietMode,
                StubInstallerMode.Unattended => StubInstallerUnattendedMode,
                
                _ => throw new NotSupportedException($"The stub installer mode of {mode} is not supported.")
            };
        }

        public async Task<bool> UpdateApp(IUpdateSettings settings, StubInstallerMode stubInstallerMode = StubInstallerMode.Quiet)
        {
            Guard.NotNull(settings, nameof(settings));
            
            // The mode flag comes first, then the status-window flag when the window is open, then
            // settings.Arguments. Trim drops the trailing space left by empty or null Arguments,
            // so Quiet with the window open and no Arguments gives "--quiet --show-status-window".
            var stubArguments = _driveWindowService.IsOpen
                ? $"{GetUpdateModeArgument(stubInstallerMode)} {StubInstallerShowStatusWindow} {settings.Arguments}".Trim()
                : $"{GetUpdateModeArgument(stubInstallerMode)} {settings.Arguments}".Trim();

            return await _appUpdater.Update(settings, stubArguments).ConfigureAwait(false);
        }

        public async Task ShowUpdateFailedDialogAsync()
        {
            App.AddHealthMetric(HealthMetrics.Updater.UpdateFailedDialogShown);

            var result = await _dialogService.ShowModalDialog(
                Resources.Strings.clouddrive_desktop_stubupdater_notfound_title,
                Resources.Strings.clouddrive_desktop_stubupdater_notfound_message,
                closeable: false)
            .ConfigureAwait(false);

            // Any other result ends the method. The positive action records its own metric and
            // opens the download link.
            if (result == DialogResult.PositiveActionClicked)
            {
                App.AddHealthMetric(HealthMetrics.Updater.UpdateFailedDialogPositiveActionClicked);

                _nav.NavigateTo(CloudDriveLink.Download);
            }
        }
    }
}
