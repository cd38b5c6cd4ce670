/*
 * Checks at startup whether a customer who has synced before still has a usable sync folder, and
 * adjusts sync state to match. It acts only when the customer's sync database file exists. It then
 * resolves the sync folder. If the folder is valid, it marks the startup context and upgrades a
 * stored app mode of 0 to include Sync. If the folder is missing while sync mode is on, it warns
 * the user and turns sync off.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.All, Frequency = RunFrequency.Always)]
    public class EnsureSyncFolderIsValidTask : StartupTask
    {
        private readonly IAppInfo _appInfo;
        private readonly ICustomerInfo _customerInfo;
        private readonly IFileSystem _fileSystem;
        private readonly Mutable<IAppSyncFolder> _syncFolder;
        private readonly IDialogService _dialogService;
        private readonly ICustomerSettings _customerSettings;
        private readonly IAppModeHandler _appModeHandler;

        public EnsureSyncFolderIsValidTask(
            IAppInfo appInfo,
            ICustomerInfo customerInfo,
            IFileSystem fileSystem,
            Mutable<IAppSyncFolder> syncFolder,
            IDialogService dialogService,
            ICustomerSettings customerSettings,
            IAppModeHandler appModeHandler)
        {
            _customerInfo = customerInfo ?? throw new ArgumentNullException(nameof(customerInfo));
            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _syncFolder = syncFolder ?? throw new ArgumentNullException(nameof(syncFolder));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
        }

        protected override async Task InternalRun(StartupContext args)
        {
            // The database file name is specific to the customer and built from the base name
            // "sync.db". Its presence is taken to mean this customer has synced on this machine.
            var syncDbPath = Path.Combine(_appInfo.DatabaseStoragePath, _customerInfo.GetCustomerDatabaseFileName("sync.db"));

            // We only want to verify the sync folder and possibly set as needing re-init sync mode if the user has been syncing previously
            if (!_fileSystem.Exists(syncDbPath))
            {
                return;
            }

            // Resolution can return null, in which case neither branch below matches and nothing
            // changes.
            var syncFolder = _syncFolder.TryInvoke();
            // A folder that resolves and exists but fails validation matches neither branch, so
            // sync mode is left as it is and no warning is shown.
            if (syncFolder != null && syncFolder.ExistsAndValid())
            {
                args.SyncFolderExistsAndIsValid = true;

                if (_customerSettings.AppMode == 0)
                {
                    // Legacy customers received AppMode=0 because sync mode wasn't stored in the database
                    _customerSettings.AppMode = _customerSettings.AppMode.SetFlags(AppMode.Sync);
                }
            }
            else if (syncFolder != null && !syncFolder.Exists() && _appModeHandler.IsSyncModeOn)
            {
                // User chooses a custom storage path without an existing sync folder, so we treat it like the user removed the sync folder manually
                await _dialogService.ShowWarning(Strings.clouddrive_desktop_syncfolder_changetitle, Strings.clouddrive_desktop_syncfolder_changedetail)
                    .ConfigureAwait(false);
                // Sync is disabled only after the warning dialog's task has completed.
                _appModeHandler.DisableSync();
            }
        }
    }
}
