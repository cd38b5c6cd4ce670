/*
 * Opens the preferences window, first recording a status-click business metric tagged with the
 * caller's location when the command parameter is a non-empty string.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.UI.Commands;
using NullGuard;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.Preferences.Commands
{
    public class LaunchPreferencesWindowCommand : CommandBase
    {
        private readonly IPreferencesWindowService _preferencesWindowService;

        public LaunchPreferencesWindowCommand(IPreferencesWindowService preferencesWindowService)
        {
            _preferencesWindowService = preferencesWindowService;
        }

        public override void Execute([AllowNull] object parameter)
        {
            // Any other parameter, including null or an empty string, skips the metric but still
            // shows the window.
            if (parameter is string location && !string.IsNullOrEmpty(location))
            {
                App.AddBusinessMetric(BusinessMetrics.StatusClick, 1L, "Preferences",
                    location, level: LogEventLevel.Information);
            }
            _preferencesWindowService.Show();
        }
    }
}
