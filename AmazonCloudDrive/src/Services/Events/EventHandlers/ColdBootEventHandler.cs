/*
 * Reacts once to the first completion of the cloud drive change-fetch start: it unsubscribes at
 * once and continues in the background. In sync mode it waits for any folder cold boot still under
 * way, creates the sync folder at its path, then cold boots the files-sync table from the cloud
 * drive database. If either step throws, the error is logged and sync is turned off through the
 * app mode handler.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.FilesSync;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class ColdBootEventHandler : CloudDriveEventHandler<CloudDriveGetChangesStartCompletedEvent>
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IFolderColdBootInfo _folderColdBootInfo;
        private readonly IFilesSyncDatabase _syncDb;
        private readonly ICloudDriveDatabase _cloudDb;
        private readonly IAppModeHandler _appModeHandler;
        private readonly LateBound<IAppSyncFolder> _syncFolder;

        public ColdBootEventHandler(ICustomerSettings customerSettings,
                                    IFolderColdBootInfo folderColdBootInfo,
                                    IFilesSyncDatabase syncDb,
                                    ICloudDriveDatabase cloudDb,                                    
                                    IAppModeHandler appModeHandler,
                                    LateBound<IAppSyncFolder> syncFolder)
        {
            _customerSettings = customerSettings;
            _folderColdBootInfo = folderColdBootInfo;
            _syncDb = syncDb;
            _cloudDb = cloudDb;
            _appModeHandler = appModeHandler;
            _syncFolder = syncFolder;
        }

        public override void OnNext(CloudDriveGetChangesStartCompletedEvent value)
        {
            // Unsubscribing first makes this a one-shot handler, so later events of this type do
            // not start Run again.
            Unsubscribe();
            Run().InBackground();
        }

        private async Task Run()
        {
            // AppMode is a flag set; any mode without the Sync flag skips all the work.
            if (!_customerSettings.AppMode.HasFlag(AppMode.Sync))
            {
                return;
            }

            if (_folderColdBootInfo.IsColdBooting)
            {
                // Waiting here keeps folder creation and the table cold boot from overlapping the
                // folder cold boot.
                await _folderColdBootInfo.ColdBootingFinished.ConfigureAwait(false);
            }
           
            try
            {
                // The sync folder is resolved only now, through the late-bound factory, not at
                // construction.
                var syncFolder = _syncFolder.Invoke();
                await syncFolder.Create(syncFolder.Path).ConfigureAwait(false);
                // Runs only after the folder exists; an exception from either step lands in the
                // same catch.
                _syncDb.ColdBootFilesTable(_cloudDb);
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Failed to create the sync folder");
                _appModeHandler.DisableSync();
            }
        }
    }
}
