/*
 * Applies and/or closes the preferences window according to the flags in the intent's CloseAction.
 * For Apply, the proxy fields are validated first. Then the dirty flag is cleared, Saving is set,
 * and five save methods run together, with Saving reset in a continuation. Each save copies
 * view-model values into customer settings. It compares old and new values before writing, so
 * business metrics mostly record real changes. A failed validation ends the call before the Close
 * step, so the window stays open.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Autofac;
using Serilog;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class PreferencesActionIntentHandler : AsyncIntentEventHandler<PreferencesActionIntent>
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IPreferencesWindowService _preferencesWindowService;
        private readonly IAppStartup _appStartup;
        private readonly IManualUploadService _manualUploadService;
        private readonly ILogger _logger;
        /// <summary>
        /// Labels attached to on/off business metrics.
        /// </summary>
        private const string Enabled = "On";
        private const string Disabled = "Off";

        public PreferencesActionIntentHandler(ICustomerSettings customerSettings,
                                              IPreferencesWindowService preferencesWindowService,
                                              IAppStartup appStartup,
                                              IManualUploadService manualUploadService,
                                              ILogger logger)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _preferencesWindowService = preferencesWindowService ?? throw new ArgumentNullException(nameof(preferencesWindowService));
            _appStartup = appStartup ?? throw new ArgumentNullException(nameof(appStartup));
            _manualUploadService = manualUploadService ?? throw new ArgumentNullException(nameof(manualUploadService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override async Task ExecuteAsync(PreferencesActionIntent value)
        {
            var viewModel = value.PreferencesViewModel;
            var action = value.CloseAction;
            // CloseAction is a flag set, so Apply and Close can both be present; Apply is handled
            // first, so a combined request saves before closing.
            if (action.HasFlag(CloseAction.Apply))
            {
                var valid = await ValidatePreferences(viewModel).ConfigureAwait(false);
                if (!valid)
                {
                    // This return also skips the Close branch below, leaving the window open with
                    // the rejected proxy values.
                    return;
                }

                viewModel.IsDirty = false;
                viewModel.Saving = true;

                // Each save method runs synchronously until its first await; only the sync and
                // account saves can await. The ContinueWith continuation runs whether the saves
                // succeed or fault, so Saving always returns to false. The awaited continuation
                // task itself completes normally, so a save exception is not rethrown here.
                await Task.WhenAll(
                            SaveAccountSettings(viewModel),
                            SaveBandwidthSettings(viewModel),
                            SaveSyncSettings(viewModel),
                            SaveProxySettings(viewModel),
                            SaveBackupSettings(viewModel))
                          .ContinueWith(_ => viewModel.Saving = false)
                          .ConfigureAwait(false);
            }

            // Reached after a successful apply, or directly when only Close is set.
            if (action.HasFlag(CloseAction.Close))
            {
                _preferencesWindowService.Close();
            }
        }

        /// <summary>
        /// Each on/off setting is compared with its stored value before being overwritten, so its
        /// metric fires only on a change; ShowNotifications is written with no metric.
        /// </summary>
        private async Task SaveAccountSettings(PreferencesViewModel viewModel)
        {
            _customerSettings.ShowNotifications = viewModel.NotificationsEnabled;

            if (_customerSettings.EnableNotificationBadging != viewModel.EnableNotificationBadging)
            {
                App.AddBusinessMetric(BusinessMetrics.EnableNotificationBadging, 1, viewModel.EnableNotificationBadging ? Enabled : Disabled);
            }
            _customerSettings.EnableNotificationBadging = viewModel.EnableNotificationBadging;

            if (_customerSettings.ExcludeHiddenFilesAndFolders != viewModel.ExcludeHiddenFiles)
            {
                App.AddBusinessMetric(BusinessMetrics.ExcludeHiddenFiles, 1, viewModel.ExcludeHiddenFiles ? Enabled : Disabled);
            }
            _customerSettings.ExcludeHiddenFilesAndFolders = viewModel.ExcludeHiddenFiles;

            // The live startup status is compared, not a stored setting, so nothing happens when
            // the system already matches the view model.
            if (_appStartup.GetApplicationStartupStatus() != viewModel.AutoStartEnabled)
            {
                _logger.Information($"[StartOnStartup] setting changed: try to switch to {viewModel.AutoStartEnabled}");

                if (!_appStartup.SetApplicationStartupStatus(viewModel.AutoStartEnabled))
                {
                    _logger.Error($"[StartOnStartup] Failed to set start on startup setting to " +
                                  $"{viewModel.AutoStartEnabled}, show the pop dialog message");

                    // If the change is refused, a prompt offers the system preferences; only the
                    // positive button publishes the intent that opens the automation pane.
                    DialogResult result = await _preferencesWindowService.ShowModalDialog(ds =>
                                       ds.ShowModalPrompt(
                                             Strings.clouddrive_desktop_preferences_option_notavailable,
                                             Strings.clouddrive_desktop_preferences_insufficientpermission_opensystempreferences,
                                             null,
                                             false,
                                             UI.DialogIcon.Information));

                    if (result == DialogResult.PositiveActionClicked){

                        var intent = new UI.Intents.LaunchSystemPreferenceIntent(
                            CloudDriveLink.AutomationSystemPreferencePane.UrlPath);

                        App.EventService.Publish(intent);
                    }

                    // The view model is reset to the status the system reports, so the checkbox
                    // shows the real state after a failure.
                    viewModel.AutoStartEnabled = _appStartup.GetApplicationStartupStatus();
                    _logger.Error($"[StartOnStartup] Failed to set value for AutoStartEnabled: resetting to " +
                                  $"{viewModel.AutoStartEnabled}");
                }
                else
                {
                        _logger.Information($"[StartOnStartup] Success changing " +
                                            $"AutoStartEnabled to {viewModel.AutoStartEnabled}");
                }

                // The metric records the final value. For example, a request to turn startup on
                // that fails while the system still reports false is logged as "Off".
                var value = viewModel.AutoStartEnabled ? Enabled : Disabled;
                App.AddBusinessMetric(BusinessMetrics.StartOnStartup, 1, value);
            }

            // The retry fires only when the stored value is true and the view model differs, that
            // is, on a change from true to false. A change from false to true does not retry.
            if (_customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary != viewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary
                && _customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary)
            {
                _manualUploadService.RetryIOSDeduped();
            }
            _customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary = viewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary;
        }

        private Task SaveBandwidthSettings(PreferencesViewModel viewModel)
        {
            // A disabled throttle is stored as 0 whatever rate the view model holds; for example,
            // upload throttling off with 500 entered stores 0.
            _customerSettings.DownloadTransferKiloBytesPerSecond = viewModel.DownloadThrottlingEnabled ? viewModel.DownloadTransferKilobytesPerSecond : 0;
            _customerSettings.UploadTransferKiloBytesPerSecond = viewModel.UploadThrottlingEnabled ? viewModel.UploadTransferKilobytesPerSecond : 0;

            
            // Rate metrics fire on every save while a limit is above 0, not only when it changes.
            if (_customerSettings.DownloadTransferKiloBytesPerSecond > 0)
            {
                App.AddBusinessMetric(BusinessMetrics.DownloadRateLimit, _customerSettings.DownloadTransferKiloBytesPerSecond, "Download Rate Selected", "Advanced Settings");
            }
            
            if (_customerSettings.UploadTransferKiloBytesPerSecond > 0)
            {
                App.AddBusinessMetric(BusinessMetrics.UploadRateLimit, _customerSettings.UploadTransferKiloBytesPerSecond, "Upload Rate Selected", "Advanced Settings");
            }

            // Queue metrics use the new count as their value and fire only on a change; the counts
            // are written after both comparisons.
            if (_customerSettings.UploadQueues != viewModel.UploadQueues)
            {
                App.AddBusinessMetric(BusinessMetrics.UploadThread, viewModel.UploadQueues);
            }

            if (_customerSettings.DownloadQueues != viewModel.DownloadQueues)
            {
                App.AddBusinessMetric(BusinessMetrics.DownloadThread, viewModel.DownloadQueues);
            }
            
            _customerSettings.UploadQueues = viewModel.UploadQueues;
            _customerSettings.DownloadQueues = viewModel.DownloadQueues;

            return Task.CompletedTask;
        }

        private async Task SaveSyncSettings(PreferencesViewModel viewModel)
        {
            if (_customerSettings.ExcludeNewCloudFolders != viewModel.ExcludeNewCloudFolders)
            {
                // A change records both a business and a health metric, chosen by the new value.
                App.AddBusinessMetric(viewModel.ExcludeNewCloudFolders
                                          ? BusinessMetrics.NewItemSyncEnabled
                                          : BusinessMetrics.NewItemSyncDisabled);
                App.AddHealthMetric(viewModel.ExcludeNewCloudFolders
                                          ? HealthMetrics.Preferences.NewItemSyncEnabled
                                          : HealthMetrics.Preferences.NewItemSyncDisabled);
            }

            _customerSettings.ExcludeNewCloudFolders = viewModel.ExcludeNewCloudFolders;
            // This is the only save that defers to the view model, and Task.WhenAll waits for it.
            await viewModel.PersistSyncSettings().ConfigureAwait(false);
        }

        private Task SaveProxySettings(PreferencesViewModel viewModel)
        {
            // The metric value is the proxy type's name as a string.
            if (_customerSettings.ProxySettingsType != viewModel.ProxySettingsType)
            {
                App.AddBusinessMetric(BusinessMetrics.ProxySettingsType,1,$"{viewModel.ProxySettingsType}");
            }
            _customerSettings.ProxySettingsType = viewModel.ProxySettingsType;
            // Server and port are written on every save, even when the proxy type is not manual
            // and they were never validated.
            _customerSettings.ProxyServer = viewModel.IpAddress;
            _customerSettings.ProxyPort = viewModel.PortNumber;

            return Task.CompletedTask;
        }

        private Task SaveBackupSettings(PreferencesViewModel viewModel)
        {
            // The null-conditional means a failed conversion stores null rather than throwing.
            _customerSettings.BackupItemInterval = viewModel.BackupItemInterval.ConvertToIntervalExpression()?.ToString();
            _customerSettings.ContentFilter = viewModel.ContentFilter;
            _customerSettings.EnableAutoConnect = viewModel.EnableAutoConnect;
            _customerSettings.EnableDeduplicationForPhotosAndVideos = viewModel.EnableDeduplicationForPhotosAndVideos;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only a manual proxy is checked; other types pass at once. A null port or an invalid host
        /// name shows a warning and returns false after the user closes it.
        /// </summary>
        private async Task<bool> ValidatePreferences(PreferencesViewModel viewModel)
        {
            if (viewModel.ProxySettingsType != ProxySettingsType.Manual)
            {
                return true;
            }

            var ipAddressValid = viewModel.IpAddress.IsHostNameValid();
            var portNumberValid = viewModel.PortNumber != null && viewModel.PortNumber.Value.IsPortNumberValid();
            if (!ipAddressValid || !portNumberValid)
            {
                await _preferencesWindowService.ShowModalDialog(ds => 
                    ds.ShowWarning(Strings.clouddrive_desktop_preferences_proxy_warning_title,
                                   Strings.clouddrive_desktop_preferences_proxy_warning_text)).ConfigureAwait(false);
                return false;
            }
            return true;
        }
    }
}
