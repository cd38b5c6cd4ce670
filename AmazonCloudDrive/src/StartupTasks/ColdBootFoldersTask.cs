/*
 * A startup task fills the local database with every available folder from the cloud service,
 * paging with a continuation token, while sync is being enabled. InternalRun hands back a task
 * that completes once the first page is saved or the first failure occurs. The remaining pages
 * keep loading in the background. The elapsed time is stored in the sync database's
 * FoldersColdBootTime, and that value together with IAppStatus.IsColdBooting decides whether a
 * later run skips the work. The cold-boot info and selective-sync cache are always reset when the
 * background work ends.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Serilog;
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ColdBootFoldersTask : StartupTask
    {
        private readonly ICloudDriveService _service;
        private readonly ICloudDriveDatabase _db;
        private readonly IFilesSyncDatabase _syncDb;
        private readonly IAppStatus _appStatus;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly IFolderColdBootInfo _folderColdBootInfo;
        private readonly SelectiveSyncService _selectiveSyncService;

        public ColdBootFoldersTask(ICloudDriveService service,
                                   ICloudDriveDatabase db,
                                   IFilesSyncDatabase syncDb,
                                   IAppStatus appStatus,
                                   IAppSettings appSettings,
                                   ILogger logger,
                                   IFolderColdBootInfo folderColdBootInfo,
                                   SelectiveSyncService selectiveSyncService)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            if (syncDb == null)
            {
                throw new ArgumentNullException("syncDb");
            }

            if (appStatus == null)
            {
                throw new ArgumentNullException("appStatus");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (folderColdBootInfo == null)
            {
                throw new ArgumentNullException("folderColdBootInfo");
            }

            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException("selectiveSyncService");
            }

            _service = service;
            _db = db;
            _syncDb = syncDb;
            _appStatus = appStatus;
            _appSettings = appSettings;
            _logger = logger;
            _folderColdBootInfo = folderColdBootInfo;
            _selectiveSyncService = selectiveSyncService;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // The work is skipped only when the app is not cold booting and an earlier run
            // recorded a time. If either condition is missing, the folders are loaded again.
            if (!_appStatus.IsColdBooting && _syncDb.FoldersColdBootTime.HasValue)
            {
                return Task.FromResult(true);
            }

            // This is set before any loading starts, so the flag is true even if the listing then
            // fails.
            args.DidColdBootFolders = true;

            // Completed from inside the background loop, letting the startup sequence continue
            // after the first page instead of waiting for all pages.
            var tcs = new TaskCompletionSource<bool>();

            // This task is not awaited or returned. Its progress reaches the caller only through
            // tcs.
            Task.Run(async () =>
            {
                try
                {
                    var stop = Stopwatch.StartNew();

                    _folderColdBootInfo.SetColdBootingStarted();

                    var nodeCount = 0;
                    string nextToken = null;

                    do
                    {
                        var considering = await _service.ListNodes("kind:FOLDER AND status:AVAILABLE", nextToken).ConfigureAwait(false);

                        // The first failed page returns false to the caller. After the first page
                        // has been saved, tcs is already complete, so a later failure is only
                        // logged. FoldersColdBootTime then stays unset, and the next run does not
                        // take the early exit.
                        if (considering == null || !considering.IsSuccessStatusCode)
                        {
                            _logger.Warning("failed to cold boot the folders in the database because {0}", considering?.Error ?? "NULL");
                            tcs.TrySetResult(false);
                            return;
                        }

                        nextToken = considering.Data.NextToken;

                        var saved = _db.SaveNode(considering.Data.Data);

                        // nodeCount is still zero only on the first page, so the caller is
                        // released after that page is saved. A first page with no nodes leaves the
                        // count at zero, and the TrySetResult repeats harmlessly on the next page.
                        if (nodeCount == 0)
                        {
                            tcs.TrySetResult(true);
                        }

                        // With pages of 200, 200 and 50 nodes, the caller resumes after the first
                        // save and 450 is logged.
                        nodeCount += considering.Data.Data.Count;

                        // A partial save is logged but does not stop the paging.
                        if (!saved)
                        {
                            _logger.Warning("failed to write some folders to the database");
                        }
                    } while (!string.IsNullOrWhiteSpace(nextToken));

                    _logger.Information("cold booted {0} folders", nodeCount);

                    stop.Stop();

                    // Storing a value here is what lets InternalRun skip on a later start when not
                    // cold booting.
                    _syncDb.FoldersColdBootTime = stop.Elapsed;
                }
                catch (Exception e)
                {
                    _logger.Fatal(e, "could not finish cold booting the folder");
                    // Reaches the caller only if the exception happens before the first page
                    // completes tcs.
                    tcs.TrySetException(e);
                }
                finally
                {
                    // Runs on success, failure or exception, so the cold-boot info always leaves
                    // the started state and the selective-sync cache is reset after folders
                    // change.
                    _selectiveSyncService.ResetCache();
                    _folderColdBootInfo.SetColdBootingFinished();
                }
            });

            return tcs.Task;
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            // Both sync must be enableable in app settings and the startup context must be
            // enabling sync.
            return Task.FromResult(_appSettings.CanEnableSync && args.EnablingSync);
        }
    }
}
