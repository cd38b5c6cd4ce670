/*
 * Adds a folder to scheduled backup when asked from the context menu. AddBackup first asks the
 * lazily created schedule-folder strategy for a warning and stops if it gets one. Otherwise, on a
 * thread-pool thread, PrepareBackup builds a ScheduledBackupItem from the current customer
 * settings and the drive's external flag, and the item is handed to the create-backup intent
 * handler. Accepted paths report an Attempt health metric, then Success or Failed, and a
 * successful run also adds a business metric. Failures inside the try are logged and swallowed
 * rather than surfaced to the caller.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.IntentHandlers;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive
{
    public class ContextMenuHelper
    {
        ILogger _logger;
        Mutable<ICustomerSettings> _customerSettings;
        Lazy<IAllowedScheduleFolderStrategy> _allowedScheduleFolderStrategy;
        CreateDefaultBackupActionIntentHandler _createBackupIntentHandler;
        IExternalDriveService _externalDriveService;
        IHealthMetricService _healthMetricsService;
        public ContextMenuHelper(ILogger logger,
            Mutable<ICustomerSettings> customerSettings,
            Lazy<IAllowedScheduleFolderStrategy> allowedScheduleFolderStrategy,
            CreateDefaultBackupActionIntentHandler createBackupIntentHandler,
            IExternalDriveService externalDriveService,
            IHealthMetricService healthMetricService
            )
        {
            logger.ThrowArgumentNullExceptionIfNull(nameof(logger));
            customerSettings.ThrowArgumentNullExceptionIfNull(nameof(customerSettings));
            allowedScheduleFolderStrategy.ThrowArgumentNullExceptionIfNull(nameof(allowedScheduleFolderStrategy));
            createBackupIntentHandler.ThrowArgumentNullExceptionIfNull(nameof(createBackupIntentHandler));
            externalDriveService.ThrowArgumentNullExceptionIfNull(nameof(externalDriveService));
            healthMetricService.ThrowArgumentNullExceptionIfNull(nameof(healthMetricService));

            _customerSettings = customerSettings;
            _allowedScheduleFolderStrategy = allowedScheduleFolderStrategy;
            _createBackupIntentHandler = createBackupIntentHandler;
            _externalDriveService = externalDriveService;
            _logger = logger;
            _healthMetricsService = healthMetricService;
        }

        public async Task AddBackup(string path)
        {
            // This check sits outside the try, so a failure here faults the returned task instead
            // of being recorded as a Failed metric.
            path.ThrowArgumentNullExceptionIfNull(nameof(path));

            _logger.Debug("Process path: " + path);
            {
                try
                {
                    // Reading Value creates the strategy on the first call. A non-empty warning
                    // marks the folder as not allowed, while null or empty lets the backup go
                    // ahead.
                    var warning = _allowedScheduleFolderStrategy.Value.GetScheduleFolderWarning(path);                    
                    if (!String.IsNullOrEmpty(warning))
                    {
                        _logger.Warning(warning);
                        // A rejected folder returns quietly with only a log entry and records no
                        // Attempt metric.
                        return;
                    }


                    _healthMetricsService.AddHealthMetricWithPivot(HealthMetrics.ContextMenu.AddBackup, Pivots.Attempt.Attempt);
                    // Awaiting the thread-pool work brings any exception it throws back into the
                    // catch below, so errors from PrepareBackup or the handler still record
                    // Failed.
                    await Task.Run(() =>
                    {
                        var item = PrepareBackup(path);
                        var intent = new CreateDefaultBackupActionIntent(item);
                        _logger.Debug($"Intent path: {intent.ScheduledBackupItem.Path}");
                        _createBackupIntentHandler.OnNext(intent);
                        var scheduleId = item.ScheduleId;
                        _logger.Debug($"Success path: {path} scheduleId: {scheduleId}");
                        _healthMetricsService.AddHealthMetricWithPivot(HealthMetrics.ContextMenu.AddBackup, Pivots.Attempt.Success);
                        App.AddBusinessMetric(BusinessMetrics.AddBackupFromContextMenu, 1);
                    }).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, so the returned task completes normally
                    // whether or not the backup was created.
                    _logger.Error($"Exception on Add Backup form Context Menu: {ex}");
                    _healthMetricsService.AddHealthMetricWithPivot(HealthMetrics.ContextMenu.AddBackup, Pivots.Attempt.Failed);
                }
            }
        }

        ScheduledBackupItem PrepareBackup(string selectedFolder)
        {
            var item = new ScheduledBackupItem(selectedFolder);
            // Settings are fetched again for each backup rather than stored by the constructor.
            var settings = _customerSettings.Invoke();
            item.ContentFilter = settings.ContentFilter;
            item.Interval = new BackupItemInterval(settings.BackupItemInterval);
            item.AvoidDuplicates = settings.EnableDeduplicationForPhotosAndVideos;
            // A null result from GetDetails is treated as not external.
            item.IsExternal = _externalDriveService.GetDetails(selectedFolder)?.IsExternal ?? false;
            item.FromScheduleRecord(item.ToScheduleRecord());
            return item;
        }
    }
}
