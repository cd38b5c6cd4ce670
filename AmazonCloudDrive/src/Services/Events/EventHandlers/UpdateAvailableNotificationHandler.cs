/*
 * Decides how to react to an available app update. If the settings ask for a sync notification, it
 * shows a toast, but no more often than the configured interval. Otherwise it posts a
 * notification-center entry and a toast when the Drive window is open, and installs quietly when
 * it is closed. _isUpdating blocks further events while a toast is pending or an install runs, and
 * is cleared when the toast is dismissed or the install finishes. Clicking the toast's action
 * button records health and business metrics and starts an unattended install.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Events.Notifications;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Update;
using Amazon.CloudDrive.UI.DriveWindow;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class UpdateAvailableNotificationHandler : CloudDriveEventHandler<UpdateAvailableEvent>
    {
        private readonly IAppUpdateService _appUpdateService;
        private readonly IAppSettings _appSettings;
        private readonly IToastNotificationService _toastNotificationService;
        private readonly IPopupNotificationCenter _notificationCenter;
        private readonly IDriveWindowService _driveWindowService;

        /// <summary>
        /// Set before any toast is shown or install starts; while true, OnNext returns without
        /// doing anything.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Starts at its default value, so the first sync notification always passes the interval
        /// check.
        /// </summary>
        private DateTimeOffset _lastUpdateAvailableNotificationShown;

        public UpdateAvailableNotificationHandler(IToastNotificationService toastNotificationService, 
            IPopupNotificationCenter notificationCenter, 
            IDriveWindowService driveWindowService,
            IAppUpdateService appUpdateService,
            IAppSettings appSettings)
        {
            _toastNotificationService = toastNotificationService;
            _notificationCenter = notificationCenter;
            _driveWindowService = driveWindowService;
            _appUpdateService = appUpdateService;
            _appSettings = appSettings;
            _isUpdating = false;
        }

        public override void OnNext(UpdateAvailableEvent e)
        {
            var settings = e.Settings;

            if (_isUpdating)
            {
                return;
            }
            
            // The toast is built, with its click and dismiss subscriptions, even when it ends up
            // not being published.
            var toastUpdateAvailable = GetToastUpdateAvailableNotificaton(e);
            if (settings.NotifyUpdateForSync)
            {
                // If the interval has not passed, nothing is shown and _isUpdating stays false, so
                // a later event can try again.
                if (ShouldNotifyUpdateAvailable)
                {
                    _isUpdating = true;
                    _lastUpdateAvailableNotificationShown = DateTimeOffset.Now;
                    _toastNotificationService.Publish(toastUpdateAvailable);                    
                }
            }
            else  // assume that we have a auto update notification
            {
                // Set before either branch, so an event arriving while the install runs or the
                // toasts are up is ignored.
                _isUpdating = true;
                if (_driveWindowService.IsOpen)
                {
                    _notificationCenter.Publish(new UpdateAvailableNotification(e.Settings));
                    _toastNotificationService.Publish(toastUpdateAvailable);
                }
                else
                {                    
                    // The continuation clears the flag whether the install task completes or
                    // faults.
                    UpdateAppAsync(settings, StubInstallerMode.Quiet)
                        .ContinueWith(_ => _isUpdating = false);
                }                
            }
        }

        private ToastUpdateAvailableNotification GetToastUpdateAvailableNotificaton(UpdateAvailableEvent e)
        {
            var isNotifyUpdateForSync = e.Settings.NotifyUpdateForSync;
            // Sync updates use the fixed sync strings. Auto updates format the title with the
            // Minutes component of AutoUpdateAfter, e.g. 1 h 5 min gives 5, not 65.
            var toastUpdateAvailable = new ToastUpdateAvailableNotification
            {
                Title = isNotifyUpdateForSync ? Strings.clouddrive_desktop_notification_syncupdate_title :
                        string.Format(Strings.clouddrive_desktop_notification_update_title, e.AutoUpdateAfter.Minutes),
                ActionButtonText = isNotifyUpdateForSync ? Strings.clouddrive_desktop_notification_syncupdate_button :
                                         Strings.clouddrive_desktop_notification_update_button,
                Message = isNotifyUpdateForSync ? Strings.clouddrive_desktop_notification_syncupdate_message :
                                 Strings.clouddrive_desktop_notification_update_message,
                Priority = ToastNotificationPriority.High
            };

            toastUpdateAvailable.OnActionClicked.Subscribe((n => {
                App.AddHealthMetric(HealthMetrics.Updater.UpdateNotificationClicked, 1, level: Serilog.Events.LogEventLevel.Information);
                App.AddBusinessMetric(BusinessMetrics.UpdateNotificationClick, 1, level: Serilog.Events.LogEventLevel.Information);

                // Runs the install on the thread pool in Unattended mode, unlike the Quiet mode
                // used when the window is closed.
                Task.Run(() => UpdateAppAsync(e.Settings, StubInstallerMode.Unattended));
            }));

            // Dismissing the toast re-enables handling of later update events.
            toastUpdateAvailable.OnDismissed.Subscribe(n => _isUpdating = false);

            return toastUpdateAvailable;
        }

        private async Task UpdateAppAsync(IUpdateSettings settings, StubInstallerMode stubInstallerMode)
        {
            _isUpdating = true;
            // When UpdateApp reports failure, the failed-update dialog is awaited before the flag
            // is cleared.
            var updateAppSuccess = await _appUpdateService.UpdateApp(settings, stubInstallerMode).ConfigureAwait(false);
            if (!updateAppSuccess)
            {
                await _appUpdateService.ShowUpdateFailedDialogAsync().ConfigureAwait(false);
            }
            _isUpdating = false;
        }

        /// <summary>
        /// True once more than NotifyForUpdateInSeconds has passed since the last sync toast; e.g.
        /// with 3600 and a toast shown 50 minutes ago, it is false.
        /// </summary>
        private bool ShouldNotifyUpdateAvailable => DateTimeOffset.Now - _lastUpdateAvailableNotificationShown >
                                                    TimeSpan.FromSeconds(_appSettings.NotifyForUpdateInSeconds);
    }
}
