/*
 * Forces the sync-to-backup migration when a ForceSyncToBackupMigrationIntent arrives. It skips
 * the call in one case: sync was never enabled before, sync mode is off now, and the migration is
 * already recorded as done.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.IntentHandlers;

public class ForceSyncToBackupMigrationIntentHandler : AsyncIntentEventHandler<ForceSyncToBackupMigrationIntent> 
{
    public ForceSyncToBackupMigrationIntentHandler(ISyncToBackupMigrationHelper syncToBackupMigrationHelper, IAppModeHandler appModeHandler, ICustomerSettings customerSettings)
    {
        _syncToBackupMigrationHelper = syncToBackupMigrationHelper;
        _appModeHandler = appModeHandler;
        _customerSettings = customerSettings;
    }

    protected override async Task ExecuteAsync(ForceSyncToBackupMigrationIntent value)
    {
        // All three conditions must hold for the early return. For example, with
        // PreviouslyEnabledSync true the migration is forced again even if
        // HasSyncBeenMigratedToBackup is already true.
        if (!_customerSettings.PreviouslyEnabledSync && !_appModeHandler.IsSyncModeOn && _customerSettings.HasSyncBeenMigratedToBackup) 
        {
            return;
        }
        
        _syncToBackupMigrationHelper.ForceSyncToBackupMigration();
    }

    private readonly IAppModeHandler _appModeHandler;
    private readonly ISyncToBackupMigrationHelper _syncToBackupMigrationHelper;
    private readonly ICustomerSettings _customerSettings;
}
