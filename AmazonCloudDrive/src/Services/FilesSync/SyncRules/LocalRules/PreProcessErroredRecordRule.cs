using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using SQLite;
using SQLiteException = SQLite.SQLiteException;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Passes a null operation to the base and always returns false, so it never selects an
    /// operation; it only resets errored records as a side effect so later rules and scans can
    /// handle them again.
    /// </summary>
    public class PreProcessErroredRecordRule : LocalRule
    {
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly IFileScannerService _fileScannerService;
        private readonly IFolderScannerService _folderScanner;


        public PreProcessErroredRecordRule(ISyncPathMapper syncPathMapper, IFilesSyncDatabase filesSyncDatabase, IFileScannerService fileScannerService, IFolderScannerService folderScanner) : base(null)
        {
            _syncPathMapper = syncPathMapper;
            _filesSyncDatabase = filesSyncDatabase;
            _fileScannerService = fileScannerService;
            _folderScanner = folderScanner;
        }

        public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null)
            {
                return false;
            }

            bool isErrored = fileSyncRecord.Status == SyncStatus.Errored;
            if (!isErrored)
            {
                return false;
            }

            // Without a stored path, the record is rebuilt from the cloud node's mapped local path
            // and the old subtree under the last-sync node is removed.
            if (fileSyncRecord.LocalPath == null)
            {
                /* handle case where not path is written to db record due to path problems in old client versions, e.g. Unicode issues*/
                // The db record knows nothing about path. When there is no path , all db records lack a parent folder too. 
                //This then gets interpreted as a root node sync record 
                //and inevitable errors out as the remote record exisctence is asserted.
                Assume.IsNotNull(cloudNode, nameof(cloudNode), "cloudNode should not be null if fileSyncRecord is null");
                // Depends on cloudNode being present; the Assume above states that precondition.
                var localPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
                fileSyncRecord.SetPath(localPath);
                // Deletes the whole stored subtree recursively, because child records built
                // without a path would otherwise hang off a wrong parent.
                _filesSyncDatabase.DeleteNode(lastSyncNode, deleteChildren: true);
                // Clearing LastSynced makes the record look never synced, so it is compared
                // afresh.
                fileSyncRecord.LastSynced = null;
            }

            //when there is a sync record that tells us to download or upload a valid file, but we previously set its state to errored, 
            //reset the record and later scan its folders to retrigger the operation
            fileSyncRecord.CloudStatus = CloudStatus.Unsynced;
            // ErrorCode and DisplayPath are cleared with the status, so the stale error does not
            // survive the reset.
            fileSyncRecord.ErrorCode = TransferError.None;
            fileSyncRecord.DisplayPath = null;
            try
            {
                // On the normal path no scan is requested; only the constraint-violation branch
                // below rescans.
                _filesSyncDatabase.SaveFile(fileSyncRecord);
            }
            catch (UniqueConstraintViolationException e)
            {
                App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.AttemptedFix, 1, e.Message, Serilog.Events.LogEventLevel.Information);
                // when you expect records to be duplicated due to the previous "PreProcessErrored" code not having a unique-constraint at the time
                // These can either be full path duplications (NodeId, LocalPath) or duplications of users having two node ids mapping to a single local path, e.g. 
                // a new NodeId gets added to a LocalPath during movement without the deletion of the old corresponding DB record
                bool successfulDBFix = true;
                // Conflicts are looked up by the column the violation reported, for example a
                // duplicated LocalPath or NodeId.
                IReadOnlyCollection<FilesSyncRecord> conflictingRecords = _filesSyncDatabase.GetConflictingRecords(fileSyncRecord, e.Column);
                if (conflictingRecords != null && conflictingRecords.Count > 0)
                {
                    // Records with a default Id were never stored, so there is nothing to delete
                    // for them.
                    foreach (var record in conflictingRecords.Where(x => x.Id != default))
                    {
                        // Because these conflicting DBs have the same path (LocalPath, NodeId) as the record we want to delete, its save to remove both wrong records and the correct one.
                        successfulDBFix = successfulDBFix && _filesSyncDatabase.DeleteFile(record, record.TargetType == TargetType.Folder, true);
                    }
                }
                // Short-circuits, so once a delete fails the save is skipped and successfulDBFix
                // stays false.
                successfulDBFix = successfulDBFix && _filesSyncDatabase.SaveFile(fileSyncRecord);

                // A rescan only makes sense with a non-empty path; without it the repaired record
                // waits for another event.
                if (successfulDBFix && !string.IsNullOrEmpty(fileSyncRecord.LocalPath))
                {
                    //scan local path again, so the problems are retriggered to be handled properly. If necessary (because the previous record was the LocalPath roots), this scan will cause the creation of LocalDriveRootRecord
                    switch (fileSyncRecord.TargetType)
                    {
                        case TargetType.Folder:
                            _folderScanner.RequestScan(new FolderScanRequest(fileSyncRecord.LocalPath)
                            {
                                FindChanges = true, //find changes ignore the fingerprints which may saved in db instead of sent to CloudDrive during a FolderScan to prevent false positives when detecting local changes
                                ScanSubFolders = true //CloudDrive folder scan is shallow (only on folder), while local scans are deep
                            });
                            break;
                        case TargetType.File:
                            _fileScannerService.RequestScan(new FileScanRequest(fileSyncRecord.LocalPath));
                            break;
                    }
                }

                // A failed repair is reported as a metric and then swallowed; the method still
                // returns false.
                if (!successfulDBFix)
                {
                    App.AddHealthMetricWithDimensions(HealthMetrics.CrashOperation.RuleIsMatch, 1, new Dictionary<Enum, object> { { Pivots.Info.Name, e.GetType().Name } });
                }
            }
            return false;
        }
    }
}
