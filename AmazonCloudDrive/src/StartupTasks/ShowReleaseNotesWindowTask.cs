/*
 * Decides on a user-initiated startup whether to show the release notes window, and shows it. It
 * requires an available network, no initial drive window screen and resolvable customer settings.
 * The decision then combines a stored release notes version check with feature-gate results.
 */
using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.FirstTime)]
    public class ShowReleaseNotesWindowTask : StartupTask
    {
        private readonly Mutable<ICustomerSettings> _customerSettings;

        private readonly IReleaseNotesWindowService _releaseNotesWindowService;
        private readonly INetworkDetector _network;
        private readonly IDriveWindowService _driveWindowService;

        public ShowReleaseNotesWindowTask(Mutable<ICustomerSettings> customerSettings, IReleaseNotesWindowService releaseNotesWindowService, INetworkDetector network, IDriveWindowService driveWindowService)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _releaseNotesWindowService = releaseNotesWindowService ?? throw new ArgumentNullException(nameof(releaseNotesWindowService));
            _network = network ?? throw new ArgumentNullException(nameof(network));
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            // Any one of these conditions stops the task before customer settings are resolved.
            if (!_network.IsAvailable || !ArgsFilter.IsUserInitiatedStartup(args) || _driveWindowService.InitialScreen != Screen.None)
            {
                return Task.FromResult(false);
            }

            var customerSettings = _customerSettings.TryInvoke();
            if (customerSettings == null)
            {
                return Task.FromResult(false);
            }

            // Any stored version other than 19 makes this true.
            var shouldShowCompletedReleaseNotes = customerSettings.ReleaseNotesVersion != 19;

            if (!App.FeatureGates.IsFeatureGateEnabled("EnableNewReleaseNotes"))
            {
                App.FeatureGates.ShouldShowReleaseNotesWindow();
                return Task.FromResult(shouldShowCompletedReleaseNotes);
            }

            // The non-short-circuit |= calls ShouldShowReleaseNotesWindow even when the version
            // check is already true. The gates are saved afterwards on this path only.
            shouldShowCompletedReleaseNotes |= App.FeatureGates.ShouldShowReleaseNotesWindow();
            App.FeatureGates.SaveActiveFeatureGates();
            return Task.FromResult(shouldShowCompletedReleaseNotes);
        }

        protected override Task InternalRun(StartupContext args)
        {
            try
            {
                _releaseNotesWindowService.Show();
                App.AddHealthMetricWithDimensions(HealthMetrics.WindowOpened.ReleaseNotes);
            }
            catch (Exception e)
            {
                // Failures while showing are written as a foreground crash and not rethrown, so
                // the returned task always completes successfully.
                App.WriteCrashLog(HealthMetrics.Crash.Foreground, e);
            }

            return Task.CompletedTask;
        }
    }
}
