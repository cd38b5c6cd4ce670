/*
 * Uploads backup records to the cloud, routing each record by target type to a file path or a
 * folder path. For files, the record is checked against its schedule's content filter, optionally
 * delayed, and read through a hash-monitoring stream. Autosave content versions are looked up, and
 * ignore or skip exceptions from the upload are turned into result statuses. The inner file upload
 * checks size and quota, computes the MD5, and ensures the cloud parent folder chain exists under
 * a process-wide lock before handing off to the storage service. Folders are created under the
 * same resolved parent and, in sync mode, passed to selective sync.
 */
using System;
using System.IO;
using Amazon.CloudDrive.Database;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public class BackupStorageService : IBackupStorageService
    {
        /// <summary>
        /// Shared by all instances and used only to pick the random upload delay.
        /// </summary>
        private static readonly Random R = new Random();
        /// <summary>
        /// A static single-permit semaphore, so across all instances only one caller at a time
        /// resolves or creates a destination folder chain.
        /// </summary>
        private static readonly SemaphoreSlim NewFolderLock = new SemaphoreSlim(1);

        private readonly ICloudDriveStorageService _storageService;
        private readonly ILogger _logger;
        private readonly IManualUploadDatabase _uploadDatabase;
        private readonly IAutoSaveDatabase _autoSaveDatabase;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IAppSettings _appSettings;
        private readonly IEventService _eventService;
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;
        private readonly IAppModeHandler _appModeHandler;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IPhotoLibraryService _photoLibraryService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IBackupPathMapper _backupPathMapper;

        public BackupStorageService(
            ICloudDriveStorageService storageService,
            IManualUploadDatabase uploadDatabase,
            IAutoSaveDatabase autoSaveDatabase,
            ISchedulesManager schedulesManager,
            IAppSettings appSettings,
            ILogger logger,
            IEventService eventService,
            INodeService nodeService,
            IFileSystem fileSystem,
            IAppModeHandler appModeHandler,
            ISelectiveSyncService selectiveSyncService,
            IPhotoLibraryService photoLibraryService,
            ICloudDriveDatabase cloudDriveDatabase,
            IBackupPathMapper backupPathMapper
        )
        {
            _uploadDatabase = uploadDatabase ?? throw new ArgumentNullException(nameof(uploadDatabase));
            _autoSaveDatabase = autoSaveDatabase ?? throw new ArgumentNullException(nameof(autoSaveDatabase));
            _schedulesManager = schedulesManager ?? throw new ArgumentNullException(nameof(schedulesManager));
            _storageService = storageService ?? throw new ArgumentNullException(nameof(storageService));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
            _selectiveSyncService = selectiveSyncService ??
                                    throw new ArgumentNullException(nameof(selectiveSyncService));
            _photoLibraryService = photoLibraryService ?? throw new ArgumentNullException(nameof(photoLibraryService));
            _backupPathMapper = backupPathMapper ?? throw new ArgumentNullException(nameof(backupPathMapper));
            _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));
        }

        public async Task<UploadResult> Upload(UploadRecord record, CancellationToken cancellationToken = default)
        {
            // Checked before dispatch so a cancelled request starts no work; the folder path does
            // not receive the token at all.
            cancellationToken.ThrowIfCancellationRequested();
            switch (record.TargetType)
            {
                case TargetType.File:
                    return await UploadFile(record, cancellationToken).ConfigureAwait(false);
                case TargetType.Folder:
                    // Photo library folders are never created as cloud folders. They report
                    // Ignored, or Errored when the record already carries
                    // NeedsPhotoLibraryPermissions, and the record's error code is passed through
                    // in both cases.
                    if (_photoLibraryService.IsPhotoLibraryPath(record.Path))
                    {
                        var status = TransferStatus.Ignored;
                        if (record.ErrorCode == TransferError.NeedsPhotoLibraryPermissions)
                        {
                            status = TransferStatus.Errored;
                        }

                        return new UploadResult
                        {
                            Status = status,
                            Error = record.ErrorCode
                        };
                    }

                    return await UploadFolder(record).ConfigureAwait(false);
                default:
                    // Any target type other than File or Folder records a health metric and fails
                    // the upload with an exception instead of returning a result.
                    App.AddHealthMetric(TransferError.TargetTypeUnknown);
                    throw new FileNotFoundException("TargetType = Unknown");
            }
        }

        /// <summary>
        /// Splits the cloud parent path into segments, dropping empty ones so "/a//b/" gives
        /// ["a","b"], and a null path gives no segments. Resolution starts from the record's
        /// DestinationNodeId, or the root node when that is null, and the mapper returns the
        /// deepest folder node, which callers use as the parent.
        /// </summary>
        public async Task<Node> GetOrCreateLastAncestor(IFileSystemObject fso)
        {
            if (!(fso is ManualUploadFileSystemObject uploadFso))
            {
                // Only manual-upload objects know their cloud parent path and destination node, so
                // any other implementation is rejected.
                throw new ArgumentException("TargetObject is not of type ManualUploadFileSystemObject");
            }

            try
            {
                // The lock is held across both the root-node lookup and the mapper call, so folder
                // creation for concurrent uploads is fully serialized.
                await NewFolderLock.WaitAsync().ConfigureAwait(false);
                var parents = uploadFso.GetCloudParentPath()?.Split(PathEx.PathSeparatorChars,
                    StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();

                var id = uploadFso.DestinationNodeId ?? (await _nodeService.GetRootNode().ConfigureAwait(false)).NodeId;
                return await _backupPathMapper.GetOrCreateBackupDestination(parents, id).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors are logged with the local path and rethrown; the finally block still
                // releases the semaphore.
                _logger.Error(ex, "Failed to ensure parents exist for file " + fso.Path);
                throw;
            }
            finally
            {
                NewFolderLock.Release();
            }
        }

        /// <summary>
        /// Turns the four ignore/skip exceptions from the inner upload into an UploadResult; every
        /// other exception, including cancellation, propagates to the caller.
        /// </summary>
        private async Task<UploadResult> UploadFile(UploadRecord record, CancellationToken cancellationToken)
        {
            var schedule = _schedulesManager.GetScheduleRecordById(record.ScheduleId);
            // A record whose schedule is not found is checked against ContentFilter.Everything.
            var scheduleContentFilter = schedule?.ContentFilter ?? ContentFilter.Everything;
            if (!scheduleContentFilter.Matches(record))
            {
                return new UploadResult() { Status = TransferStatus.Errored, Error = TransferError.FileTypeNotSupported };
            }

            // Random.Next excludes its upper bound, so a setting of 5 waits between 5 and 9 whole
            // seconds; cancelling during the wait throws.
            if (_appSettings.UploadDelayInSeconds > 0)
            {
                await Task.Delay(
                    TimeSpan.FromSeconds(R.Next(_appSettings.UploadDelayInSeconds, _appSettings.UploadDelayInSeconds * 2)),
                    cancellationToken).ConfigureAwait(false);
            }

            // An edited copy of the file is uploaded in preference to the original path when one
            // exists.
            using (var stream = _fileSystem.UploadStream(record.EditedPath ?? record.Path))
            {
                // Both the raw stream and its monitoring wrapper are disposed when the upload
                // finishes or throws.
                using (var hashStream = record.GetMonitorMetricStream(stream))
                {
                    if (!stream.CanRead)
                    {
                        throw new StreamNotReadableException(
                            "The stream doesn't support reading because it's CanRead property is false.");
                    }

                    // Handle AutoSave record nodeId retrieval
                    var overwriteByContentVersion = false; // allow overwrite of existing node if content versions match
                    var enforceContentVersion = false;
                    var previousContentVersion = 0;
                    if (record.IsAutoSave())
                    {
                        var autoSayRecord = _autoSaveDatabase.GetAutoSaveRecordByLocalPath(record.Path, record.ScheduleId);
                        // Only an existing autosave record with a node id and a non-zero content
                        // version targets that node and enforces the version match; otherwise the
                        // upload proceeds as a new file with overwrite off.
                        if (autoSayRecord is { NodeId: not null, ContentVersion: not 0 })
                        {
                            overwriteByContentVersion = true;
                            record.NodeId = autoSayRecord.NodeId;
                            enforceContentVersion = true;
                            previousContentVersion = autoSayRecord.ContentVersion;
                        }
                    }

                    // Files at or above the multipart threshold finish as
                    // MultipartUploadCompleting rather than Completed, since the part upload still
                    // has to be finalized.
                    var status = record.IsMultipartUpload(_appSettings.MultipartUploadMinSizeInBytes)
                        ? TransferStatus.MultipartUploadCompleting
                        : TransferStatus.Completed;

                    var error = TransferError.None;
                    Node result;
                    try
                    {
                        result = await UploadFile(record, hashStream, cancellationToken, overwriteByContentVersion,
                            enforceContentVersion, previousContentVersion).ConfigureAwait(false);
                    }
                    catch (FileIgnoredException ex)
                    {
                        // The exception carries the existing node, which is returned. A record
                        // being retried because a resumable upload was completing counts as
                        // Completed instead of Ignored.
                        result = ex.Node;
                        status = record.RetryReason == RetryReason.ResumableCompleting
                            ? TransferStatus.Completed
                            : TransferStatus.Ignored;
                    }
                    catch (FileIgnoredForPotientialDuplicationException)
                    {
                        // No node is returned, and the status and error both flag that the check
                        // before upload stopped the file.
                        result = null;
                        status = TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads;
                        error = TransferError.PreUploadCheckFailed;
                    }
                    catch (FileSkippedException)
                    {
                        result = null;
                        status = TransferStatus.Skipped;
                    }
                    catch (FileIgnoredPreUploadException)
                    {
                        // Same status choice as FileIgnoredException, but without a node and with
                        // the error set to PreUploadCheckFailed.
                        result = null;
                        status = record.RetryReason == RetryReason.ResumableCompleting
                            ? TransferStatus.Completed
                            : TransferStatus.Ignored;
                        error = TransferError.PreUploadCheckFailed;
                    }

                    return new UploadResult() { Node = result, Status = status, Error = error };
                }
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order: local id, maximum size, zero size, quota, hash, parent
        /// folder, reupdate existence, and only then the actual upload. A check that fails before
        /// the parent lookup creates no cloud folders.
        /// </summary>
        private async Task<Node> UploadFile(UploadRecord record, HashStream stream, CancellationToken cancellationToken,
            bool allowOverwrite, bool enforceContentVersion, int previousContentVersion)
        {
            if (stream.CanSeek)
            {
                var length = stream.Length;
                // A local id is generated only when resumable uploads are on, the stream is
                // seekable and longer than the threshold, and the record has none yet. The
                // database call may replace the record by ref, and if it fails the upload is
                // aborted.
                if (_appSettings.ResumableUploadsEnabled && length > _appSettings.ResumableUploadsMinSizeInBytes &&
                    string.IsNullOrWhiteSpace(record.LocalId) && !_uploadDatabase.GenerateLocalId(ref record))
                {
                    throw new Exception("could not update local_id in the database.");
                }
            }

            var fso = new ManualUploadFileSystemObject(record);

            if (fso.Size > _appSettings.CloudDriveServiceUploadMaxFileSizeInBytes)
            {
                throw new FileSizeTooLargeException();
            }

            // Empty files are rejected so they can be retried later, except on a retry caused by
            // the size changing during a previous upload.
            if (record.RetryReason != RetryReason.SizeChangedDuringUpload && fso.Size == 0)
            {
                throw new ZeroSizeFileShouldDebounceException();
            }

            // The quota check is skipped for deduped uploads and reupdate retries. A failure
            // publishes an OverQuota account event before throwing.
            if (record.UploadType != UploadType.Deduped && record.RetryReason != RetryReason.Reupdate &&
                !_storageService.CanUploadFile(fso, 0))
            {
                _eventService.Publish(new AccountStateEvent(AccountState.OverQuota));
                _logger.Error("file {0} puts the account over quota.", fso.Path);
                throw new FileOverQuotaException();
            }

            // The hash is computed over the stream before the upload, and the stream length
            // replaces the record size used for the later size comparison.
            stream.ComputeHash(cancellationToken);
            record.PrecomputedMd5 = stream.Md5Hash?.ToHexString();
            record.Size = stream.Length;

            var node = await GetOrCreateLastAncestor(fso).ConfigureAwait(false);
            record.ParentId = node.NodeId;

            // Overwrite is also allowed for reuploads and reupdate retries, on top of the autosave
            // content-version case passed in.
            allowOverwrite |= record.UploadType == UploadType.Reupload || record.RetryReason == RetryReason.Reupdate;

            if (record.RetryReason == RetryReason.Reupdate)
            {
                // A reupdate needs the local file to still exist. When it doesn't, a health metric
                // is recorded and the file is reported as ignored through FileIgnoredException.
                if (fso.Path == null || !_fileSystem.Exists(fso.Path))
                {
                    App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.BackupLocalContentNotFound);
                    throw new FileIgnoredException("Reupdate file for node " + record.NodeId + " not found");
                }

                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.BackupLocalContentFound);
            }

            var result = await _storageService.UploadFile(record, stream, allowOverwrite, enforceContentVersion,
                previousContentVersion, cancellationToken).ConfigureAwait(false);

            // Throw SizeChangedDuringUploadException if the file size changed during upload and its an autosave file
            // so that the upload can be retried immediately
            if (record.IsAutoSave() && record.Size != _fileSystem.GetPath(record.Path).Size)
            {
                _logger.Debug("File size changed during upload: {Path}, Expected Size: {ExpectedSize}, Actual Size: {ActualSize}",
                    record.Path, record.Size, _fileSystem.GetPath(record.Path).Size);
                // The exception carries the node that was just uploaded.
                throw new SizeChangedDuringUploadException(result);
            }

            return result;
        }

        /// <summary>
        /// Takes no cancellation token. A missing local folder throws before any cloud folder is
        /// created.
        /// </summary>
        private async Task<UploadResult> UploadFolder(UploadRecord record)
        {
            if (!_fileSystem.Exists(record.Path))
            {
                throw new DirectoryNotFoundException($"Folder for record '{record.Id}' [{record.Path}] does not exist.");
            }

            var fso = new ManualUploadFileSystemObject(record);

            var parentNode = await GetOrCreateLastAncestor(fso).ConfigureAwait(false);

            var result = TransferStatus.Completed;
            Node node;
            try
            {
                if (fso.Name.Equals("Amazon Drive") && parentNode.NodeId == _cloudDriveDatabase.RootNode.NodeId) {
                  // If the user has selected their entire Amazon Drive ensure that the Amazon Drive root folder maps to the existing root folder
                  node = _cloudDriveDatabase.RootNode;
                } else {
                  node = await _storageService.CreateFolder(fso, parentNode.NodeId).ConfigureAwait(false);
                }   
            }
            catch (FolderIgnoredException ex)
            {
                // An ignored folder still returns its existing node, so it is still passed to
                // selective sync below.
                node = ex.Node;
                result = TransferStatus.Ignored;
            }

            // The selective sync result is only logged, at Warning level when it is false, and
            // never changes the returned status.
            if (node != null && _appModeHandler.IsSyncModeOn)
            {
                var selectiveSyncResult = await _selectiveSyncService.UpdateNode(node, false, ExcludedFolderReason.ManualUpload).ConfigureAwait(false);
                _logger.Write(selectiveSyncResult ? LogEventLevel.Information : LogEventLevel.Warning,
                    $"Selective Sync Update Result for folder '{record.Path}': {selectiveSyncResult}");
            }

            return new UploadResult() { Node = node, Status = result };
        }
    }
}
