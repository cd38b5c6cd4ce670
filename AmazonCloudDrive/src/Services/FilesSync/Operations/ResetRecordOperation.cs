/*
 * Resets a sync record by deleting it from the database and then asking the scanners to find the
 * item again from scratch. If the local path still exists, a file or folder scan is requested with
 * a start delay; otherwise a cloud scan is requested after the same delay. Persist always throws,
 * so a record under reset is never saved.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class ResetRecordOperation : Operation
    {
        private readonly IFileSystem _fileSystem;
        private readonly IFolderScannerService _folderScannerService;
        private readonly IFileScannerService _fileScannerService;
        private readonly ICloudDriveScannerService _cloudScannerService;

        /// <summary>
        /// Used as StartDelay on the local scan requests, so a folder request built at time T gets
        /// a StartTime of T plus 5 seconds; it is also waited out directly before the cloud scan.
        /// </summary>
        private static readonly TimeSpan ScanStartDelay = TimeSpan.FromSeconds(5);

        public ResetRecordOperation(
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IFolderScannerService folderScannerService,
            [NotNull] IFileScannerService fileScannerService,
            [NotNull] ICloudDriveScannerService cloudScannerService,
            [NotNull] ILogger logger) : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (folderScannerService == null)
            {
                throw new ArgumentNullException("folderScannerService", "[NullGuard] folderScannerService is null.");
            }

            if (fileScannerService == null)
            {
                throw new ArgumentNullException("fileScannerService", "[NullGuard] fileScannerService is null.");
            }

            if (cloudScannerService == null)
            {
                throw new ArgumentNullException("cloudScannerService", "[NullGuard] cloudScannerService is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            this._fileSystem = fileSystem;
            _folderScannerService = folderScannerService;
            _fileScannerService = fileScannerService;
            _cloudScannerService = cloudScannerService;
        }

        public override bool Persist()
        {
            // Throws on every call; the record is deleted in InternalRun, so there is nothing to
            // save.
            throw new InvalidOperationException("Persist is not permitted for record that is being reset/deleted");
        }

        protected override async Task<bool> InternalRun([NotNull] ISyncContext context,
            CancellationToken cancellationToken)
        {
            Log.Information($"Resetting {FileRecord} ...");
            // Deletion comes first; if it fails, no metric is recorded and no scan is requested.
            var isdeleted = FilesSyncDatabase.DeleteFile(FileRecord, true, true);
            if (!isdeleted)
            {
                Log.Information($"Failed to reset {FileRecord} because it could not be deleted");
                return false;
            }

            // Every successful reset counts as a sync reliability failure, tagged with the
            // record's text and its retry count.
            App.AddHealthMetricWithPivot(
                HealthMetrics.Reliability.Sync, Pivots.Reliability.Failure, 1, $"{FileRecord} | Retries: {FileRecord.Retries}");

            // A null or empty path, or one no longer on disk, sends the flow to the cloud scan
            // branch instead.
            if (!string.IsNullOrEmpty(FileRecord.LocalPath) && this._fileSystem.Exists(this.FileRecord.LocalPath))
            {
                // Target types other than File and Folder request no scan at all, yet the method
                // still returns true.
                switch (FileRecord.TargetType)
                {
                    case TargetType.File:
                        _fileScannerService.RequestScan(new FileScanRequest(FileRecord.LocalPath)
                                                    {StartDelay = ScanStartDelay });
                        break;
                    case TargetType.Folder:
                        // ScanChildren must be set as well, because ScanSubFolders reads false
                        // without it.
                        _folderScannerService.RequestScan(new FolderScanRequest(FileRecord.LocalPath)
                        {
                            FindChanges = true, ScanSubFolders = true, ScanChildren = true,
                            StartDelay = ScanStartDelay
                        });
                        break;
                }
            }
            else
            {
                // The wait can be cancelled. If the token fires, the continuation is cancelled
                // too, the await throws an OperationCanceledException, and no cloud scan is
                // requested even though the record is already deleted.
                await Task.Delay(ScanStartDelay, cancellationToken).ContinueWith(_ =>
                {
                    _cloudScannerService.RequestScan(true, true);
                }, cancellationToken).ConfigureAwait(false);
            }

            return true;
        }
    }
}
