using System;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI;
using Serilog;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Moves a customer off the legacy sync folder: the sync folder becomes a backup (as one added
    /// from the Finder's menu), sync mode is turned off, and the customer is marked as migrated.
    /// </summary>
    public class SyncToBackupMigrationHelper : ISyncToBackupMigrationHelper
    {
        private readonly IAppModeHandler _appModeHandler;
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly ContextMenuHelper _contextMenuHelper;
        private readonly IAllowedScheduleFolderStrategy _allowedScheduleFolderStrategy;
        private readonly IHealthMetricService _healthMetricService;
        private readonly ILogger _logger;

        public SyncToBackupMigrationHelper(IAppModeHandler appModeHandler, Mutable<ICustomerSettings> customerSettings,
            ContextMenuHelper contextMenuHelper, IAllowedScheduleFolderStrategy allowedScheduleFolderStrategy, IHealthMetricService healthMetricService, ILogger logger)
        {
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _contextMenuHelper = contextMenuHelper ?? throw new ArgumentNullException(nameof(contextMenuHelper));
            _allowedScheduleFolderStrategy = allowedScheduleFolderStrategy ?? throw new ArgumentNullException(nameof(allowedScheduleFolderStrategy));
            _healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// False when sync is not on (nothing to move) or the backup could not be added; a sync folder
        /// refused as a backup for another reason than being the sync folder (it overlaps a backup) fails
        /// and stays synced.
        /// </summary>
        public bool SyncToBackupMigration()
        {
            _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigration.Start);
            var settings = _customerSettings();
            if (settings == null || !_appModeHandler.IsSyncModeOn)
            {
                _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigration.NoActiveSync);
                return false;
            }

            try
            {
                // Sync ends first: a folder is refused as a backup while it is the sync folder.
                var syncPath = settings.SyncPath;
                var warning = _allowedScheduleFolderStrategy.GetScheduleFolderWarning(syncPath);
                if (!string.IsNullOrEmpty(warning) && warning != Strings.clouddrive_desktop_schedules_syncfolder_warningmessage)
                {
                    throw new InvalidOperationException(warning);
                }

                _appModeHandler.DisableSync();
                _contextMenuHelper.AddBackup(syncPath).Wait();
                settings.HasSyncBeenMigratedToBackup = true;
                _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigration.Success);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to move the sync folder to a backup.");
                _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigration.FailToAddBackup);
                return false;
            }
        }

        /// <summary>
        /// Ends sync whatever happens: when the folder could not be moved, sync is still turned off.
        /// </summary>
        public void ForceSyncToBackupMigration()
        {
            if (SyncToBackupMigration())
            {
                return;
            }

            if (_appModeHandler.IsSyncModeOn)
            {
                _appModeHandler.DisableSync();
            }

            var settings = _customerSettings();
            if (settings != null)
            {
                settings.HasSyncBeenMigratedToBackup = true;
            }
        }
    }
}
