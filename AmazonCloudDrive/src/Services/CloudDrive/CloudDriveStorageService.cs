/*
 * Uploads files and creates folders in the cloud drive, checking the local node database before
 * calling the service. Folder creation returns a folder that already exists under the same parent,
 * found locally or through a 409 Conflict reply, instead of creating a second one. File upload
 * runs in stages: a size limit, a pre-upload check (lookup by local id, md5 deduplication, quota,
 * node status), then a choice of multipart, legacy (resumable) or simple uploader. A response
 * handler then turns the service reply into a saved node or a typed exception. Two parallel paths
 * exist: one driven by an UploadRecord, which writes resolved node ids back into it, and an older
 * one driven by an IFileSystemObject and explicit parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Serilog;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.Services.Quota;
using Amazon.CloudDrive.Services.Weblab;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Every field is readonly and set once in the constructor. Per-upload state travels through
    /// method parameters, the UploadRecord and the node database, never through fields of this
    /// class.
    /// </summary>
    public class CloudDriveStorageService : ICloudDriveStorageService
    {
        private readonly IAccountService _accountService;
        private readonly IAccountInfo _accountInfo;
        private readonly IAppSettings _appSettings;
        private readonly ICustomerSettings _customerSettings;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IEventService _eventService;
        private readonly ILogger _logger;
        private readonly INodeService _nodeService;
        private readonly ICloudDriveService _service;
        /// <summary>
        /// Consulted twice on the record path: before uploading, for the record and any same-named
        /// file under the parent, and after a name-conflict reply, for the schedule-wide choice.
        /// </summary>
        private readonly IConflictStrategy _nameConflictStrategy;
        private readonly IHealthMetricService _healthMetricService;
        /// <summary>
        /// The legacy uploader handles resumable and zero-byte-capable uploads. The simple uploader
        /// sends the file in one request. The multipart uploader handles records that
        /// IsMultipartUpload accepts.
        /// </summary>
        private readonly ILegacyUploader _legacyUploader;
        private readonly ISimpleUploader _simpleUploader;
        private readonly IMultipartUploader _multipartUploader;
        private readonly IFileSystem _fileSystem;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        /// <summary>
        /// HasEnoughQuota asks this manager to reserve space. A successful quota check therefore
        /// also holds a reservation for the file path.
        /// </summary>
        private readonly IQuotaManager _quotaManager;
        #region Constructor/Destructors

        public CloudDriveStorageService(
            [NotNull] ICloudDriveService service,
            [NotNull] INodeService nodeService,
            [NotNull] ICloudDriveDatabase cloudDriveDatabase,
            [NotNull] IEventService eventService,
            [NotNull] IAppSettings appSettings,
            [NotNull] ICustomerSettings customerSettings,
            [NotNull] IAccountService accountService,
            [NotNull] IAccountInfo accountInfo,
            [NotNull] ILogger logger,
            [NotNull] IConflictStrategy nameConflictStrategy,
            [NotNull] IWeblabManager weblabManager,
            [NotNull] IHealthMetricService healthMetricService,
            [NotNull] ILegacyUploader legacyUploader,
            [NotNull] ISimpleUploader simpleUploader,
            [NotNull] IMultipartUploader multipartUploader,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IRemoteExperimentHelper remoteExperimentHelper,
            [NotNull] IQuotaManager quotaManager)
        {
            _service = service;
            _nodeService = nodeService;
            _cloudDriveDatabase = cloudDriveDatabase;
            _eventService = eventService;
            _appSettings = appSettings;
            _customerSettings = customerSettings;
            _accountService = accountService;
            _accountInfo = accountInfo;
            _logger = logger;
            _nameConflictStrategy = nameConflictStrategy;
            _healthMetricService = healthMetricService;
            _legacyUploader = legacyUploader;
            _simpleUploader = simpleUploader;
            _multipartUploader = multipartUploader;
            _fileSystem = fileSystem;
            _remoteExperimentHelper = remoteExperimentHelper;
            _quotaManager = quotaManager;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The root is checked for both a missing node and a missing NodeId, so callers can rely on
        /// the returned node having an id.
        /// </summary>
        public async Task<Node> GetRootFolder()
        {
            var rootNode = await _nodeService.GetRootNode().ConfigureAwait(false);

            if (rootNode is null || rootNode.NodeId is null)
            {
                throw new DirectoryNotFoundException();
            }

            return rootNode;
        }

        // Backup-specific method, and should not be built upon!
        public async Task<Node> CreateFolder([JetBrains.Annotations.NotNull] IFileSystemObject fso, [JetBrains.Annotations.NotNull] string parentNodeId, bool throwOnIgnored = false, 
            List<string> labels = null, bool forceNetwork = false)
        {
            // Unpacks the name and both dates from the file system object, so an existing folder
            // is matched by name alone, not by its dates.
            var response = await CreateFolder(
                fso.Name,
                parentNodeId,
                fso.CreatedDate,
                fso.ModifiedDate,
                throwOnIgnored,
                labels,
                forceNetwork).ConfigureAwait(false);

            return response;
        }

        // Backup-specific method, and should not be built upon!
        public async Task<Node> CreateFolder([JetBrains.Annotations.NotNull] string name, [JetBrains.Annotations.NotNull] string parentNodeId, DateTimeOffset? createdDate = null, DateTimeOffset? modifiedDate = null,
            bool throwOnIgnored = false, List<string> labels = null, bool forceNetwork = false)
        {
            // Only the parent id is validated. The name goes unchecked into both the database
            // lookup and the service request.
            Require.IsNotNullOrWhiteSpace(parentNodeId, nameof(parentNodeId));

            // With forceNetwork set, the database is skipped and the service is always asked. An
            // existing folder then surfaces only through a Conflict reply.
            if (!forceNetwork)
            {
                // Lookup in the database if it already exists
                var dupNode = _cloudDriveDatabase.GetNodeByNameAndParentIfExists(name, parentNodeId, "FOLDER");
                if (dupNode != null)
                {
                    // Return it from database!
                    _logger.Information("Folder {0} exists under parent {1}. Skip creating", name, parentNodeId);
                    // Lets callers tell an existing folder from a new one. The exception carries
                    // the existing node, so the caller still gets its id.
                    if (throwOnIgnored)
                    {
                        throw new FolderIgnoredException("Folder was already in the database.  Skip creating.", dupNode);
                    }

                    return dupNode;
                }
            }

            CloudDriveFolderMetadata folderMetadata;
            folderMetadata = new CloudDriveFolderMetadata
            {
                Name = name,
                Parents = new List<string> { parentNodeId },
                ClientProperties =
                        new ClientProperties { DateCreated = createdDate, DateUpdated = modifiedDate },
                Labels = labels
            };

            // A 409 Conflict whose body is a FOLDER means the name is already taken by a folder.
            // Setting the status to OK makes ReturnOrThrowExceptionOnFailure hand back that node
            // instead of failing. A conflict with any other kind keeps its 409 status and fails at
            // the final unwrap.
            AmazonHttpResponse<Node> response = await _service.CreateFolder(folderMetadata).ConfigureAwait(false);
            if (response != null && response.StatusCode == HttpStatusCode.Conflict )
            {
                if (response?.Data.Kind == "FOLDER")
                {
                    // Folder already exists in CloudDrive so we skip it
                    _logger.Information("Folder with name {0} in CloudDrive. Skip creating", name);
                    response.StatusCode = HttpStatusCode.OK;

                    if (throwOnIgnored)
                    {
                        // The existing folder is saved before throwing, so the next call for the
                        // same name and parent is answered from the database without a network
                        // round trip.
                        var dupNode = response.ReturnOrThrowExceptionOnFailure();
                        _cloudDriveDatabase.SaveNode(dupNode);
                        throw new FolderIgnoredException("Folder was already in the CloudDrive.  Skip creating.", dupNode);
                    }
                }
            }

            // Saving every created or reused folder is what lets the duplicate lookup above find
            // it on later calls.
            var node = response.ReturnOrThrowExceptionOnFailure();
            _cloudDriveDatabase.SaveNode(node);
            return node;
        }

        /// <summary>
        /// The order matters. The size limit is checked first, with no network use; then the
        /// pre-upload check, which may throw or return an already-present node; then any service
        /// response it produced; then an optional size recheck; and only then the choice of
        /// uploader.
        /// </summary>
        [NotNull]
        public async Task<Node> UploadFile([NotNull] UploadRecord uploadRecord, [NotNull] HashStream stream, bool allowOverwrite, bool enforceContentVersion, int previousContentVersion, CancellationToken cancellationToken)
        {
            var fileSize = uploadRecord.Size;
            if (fileSize > _appSettings.CloudDriveServiceUploadMaxFileSizeInBytes)
            {
                throw new FileSizeTooLargeException();
            }

            // Returns a CloudNode only when the content is already in the cloud. In that case the
            // node is cached and returned without uploading anything.
            CloudNodeResult result = await PreUploadCheck(uploadRecord, stream, allowOverwrite).ConfigureAwait(false);
            if (result.CloudNode != null)
            {
                _cloudDriveDatabase.SaveNode(result.CloudNode);
                _logger.Information($"PreUpload check success, {result.CloudNode}");
                return result.CloudNode;
            }

            AmazonHttpResponse<Node> nodeResponse = result.Response;
            // Resuming needs a local id, a seekable stream, the setting switched on, and a size
            // strictly above the minimum. With a minimum of 1000 bytes, a 1000-byte file is not
            // resumed but a 1001-byte file is.
            var isLocalIdAvailable = !string.IsNullOrWhiteSpace(uploadRecord.LocalId);
            var tryResume = isLocalIdAvailable && stream.CanSeek && _appSettings.ResumableUploadsEnabled &&
                            fileSize > _appSettings.ResumableUploadsMinSizeInBytes;
            var isLegacyUpload = uploadRecord.IsLegacyUpload(tryResume);

            // A response is present only when CloudNodeCheck fetched the node from the service and
            // found no status it acts on, or the fetch failed. Passing it through the handler
            // turns a failed lookup into the matching exception.
            if (nodeResponse != null)
            {
                return await HandleNodeResponse(nodeResponse, uploadRecord.Path, uploadRecord.PrecomputedMd5, tryResume, isLegacyUpload).ConfigureAwait(false);
            }

            // Overwrite needs both the caller's permission and the pre-check's verdict that an
            // AVAILABLE node with different content exists.
            var overwrite = allowOverwrite && result.Overwrite;

            // Under experiment treatment "T1", the size recorded in the record is compared with
            // the file's current size on disk. A mismatch aborts before the UploadStarted metric
            // is counted.
            if (_remoteExperimentHelper.GetTreatment(_appSettings.EnableFileSizeCheckBeforeUpload) == "T1" &&
                uploadRecord.Size != _fileSystem.GetPath(uploadRecord.Path).Size)
            {
                _logger.Debug("File size changed before upload: {uploadRecord.Path}, Expected Size: {uploadRecord.Size}, Actual Size: {_fileSystem.GetPath(uploadRecord.Path).Size}", uploadRecord.Path, uploadRecord.Size, _fileSystem.GetPath(uploadRecord.Path).Size);
                throw new SizeChangedBeforeUploadException(uploadRecord);
            }

            // Counted only for uploads that reach an uploader. Early returns from the pre-check
            // and the response path above are not counted.
            _healthMetricService.AddHealthMetric(HealthMetrics.UploadFunnel.UploadStarted);

            if (uploadRecord.IsMultipartUpload(
                _appSettings.MultipartUploadMinSizeInBytes))
            {
                if (overwrite)
                {
                    // Prefers the node id found by the pre-check and keeps the record's own id
                    // otherwise. Overwrite is dropped when neither gives an id, so the multipart
                    // uploader is never asked to overwrite without a target.
                    uploadRecord.NodeId = result.NodeId ?? uploadRecord.NodeId;
                    overwrite = overwrite && uploadRecord.NodeId != null;
                }

                return await _multipartUploader.ResumeOrUploadFile(uploadRecord,
                    overwrite,
                    cancellationToken).ConfigureAwait(false);
            }

            return await UploadViaSimpleOrLegacyUploader(uploadRecord, stream, tryResume, result.NodeId, allowOverwrite, overwrite, enforceContentVersion, previousContentVersion, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The record-based pre-check. It may write a node id found by local id back into
        /// uploadRecord.NodeId, and the multipart branch in UploadFile later reads that id.
        /// </summary>
        private async Task<CloudNodeResult> PreUploadCheck(
            UploadRecord uploadRecord,
            HashStream stream,
            bool allowOverwrite)
        {
            var fso = new ManualUploadFileSystemObject(uploadRecord);
            var nodeId = uploadRecord.NodeId;
            var localId = uploadRecord.LocalId;
            var parentNodeId = uploadRecord.ParentId;
            var md5 = uploadRecord.PrecomputedMd5;
            var path = uploadRecord.Path;

            var forceNodeIdLookupUsingLocalId = uploadRecord.ShouldForceNodeIdLookupUsingLocalId();
            // The service lookup runs only when the record forces it, no node id is known yet, and
            // a local id exists.
            if (forceNodeIdLookupUsingLocalId && string.IsNullOrEmpty(nodeId) && !string.IsNullOrEmpty(localId))
            {
                App.AddHealthMetric(HealthMetrics.CloudDriveService.GetNodeIdForLocalId);

                // The lookup key is a hash string built from the local id joined with the md5, so
                // the key changes with both the local file and its content.
                var nodeIdResponse = await _service.GetNodeIdForLocalId((localId + md5).ToHashString()).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
                nodeId = nodeIdResponse?.Data?.NodeId;
                // A failed or empty lookup leaves the record's existing NodeId in place.
                uploadRecord.NodeId = nodeId ?? uploadRecord.NodeId;
            }

            // Without a node id, the match is by file name and parent among FILE nodes. With an
            // id, the match is by id, whatever the node's current name.
            var cloudNode = nodeId == null
                ? _cloudDriveDatabase.GetNodeByNameAndParentIfExists(PathEx.GetFileName(path), parentNodeId, "FILE")
                : _cloudDriveDatabase.GetNodeByNodeId(nodeId);

            // No need to upload it if md5 hash's are the same
            var isPlainAvailableUpload = cloudNode?.ContentProperties?.MD5 == md5 && cloudNode?.Status == "AVAILABLE";

            // A node with the same md5 anywhere in the database also counts as already uploaded,
            // unless deduplication is suppressed. A name or id match found earlier stays in
            // cloudNode and is not replaced by the md5 match.
            if (!isPlainAvailableUpload && uploadRecord.GetSuppressFileUpload() != SuppressFileUpload.Deduplication)
            {
                // Check if md5 hash exist somewhere else
                var matchingMd5Cachedmd5CheckedNode = _cloudDriveDatabase.GetNodeByMd5(md5);

                isPlainAvailableUpload = matchingMd5Cachedmd5CheckedNode != null;

                // Inject into the cloudNode if the path matches
                cloudNode = cloudNode ?? matchingMd5Cachedmd5CheckedNode;
            }

            // The record path always throws on a match rather than returning the node. The
            // parameter-based overload returns the node instead when throwOnIgnored is false.
            if (isPlainAvailableUpload && !uploadRecord.ShouldSuppressMd5Check())
            {
                var ignoreMessage = $"MD5 matches for file with path {path} in the database. Skip creating.";
                _logger.Information(ignoreMessage, path);
                throw new FileIgnoredPreUploadException(ignoreMessage, cloudNode);
            }

            // The HEIC check runs when duplicate filtering is on, or when the customer has not yet
            // seen the duplicates prompt.
            if (_customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary || !_customerSettings.HasCustomerSeenApplePhotosDuplicatesPrompt)
            {
                // fso here is always a ManualUploadFileSystemObject, built from the record above.
                // The test therefore hinges on PhotoLibraryPath being set and on a
                // case-insensitive .heic extension.
                if (fso is ManualUploadFileSystemObject manualFso && manualFso.DatabaseRecord.PhotoLibraryPath != null && fso.Path.EndsWith(".heic", StringComparison.OrdinalIgnoreCase))
                {
                    var firstTwoBytes = new byte[2];
                    // Reads up to two bytes from the stream's current position. A .heic file whose
                    // content starts with bytes that IsJpegBom accepts is treated as a likely
                    // duplicate and skipped.
                    stream.Read(firstTwoBytes, 0, firstTwoBytes.Length);
                    if (firstTwoBytes.IsJpegBom())
                    {
                        throw new FileIgnoredForPotientialDuplicationException("Ignoring upload since this could be a potential duplicate of file uploaded by the iOS app");
                    }
                }
            }

            // Quota is not checked when the md5 check is suppressed.
            if (!uploadRecord.ShouldSuppressMd5Check())
            {
                // When overwriting, only the growth is charged. A new 300-byte file replacing a
                // 200-byte node reserves 100 bytes. A smaller replacement passes a negative size,
                // and so does any over-quota account whose data is current.
                var existingSize = allowOverwrite ? cloudNode?.ContentProperties.Size ?? 0 : 0;

                if (!CanUploadFile(fso, existingSize))
                {
                    // The OverQuota account event is published before throwing, so listeners learn
                    // of the state even though this upload stops here.
                    _eventService.Publish(new AccountStateEvent(AccountState.OverQuota));
                    _logger.Error("file {0} puts the account over quota.", fso.Path);

                    throw new FileOverQuotaException();
                }
            }

            CloudNodeResult result = await CloudNodeCheck(cloudNode, uploadRecord, allowOverwrite).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Decides from the node's status whether to skip, overwrite, start fresh or defer. In the
        /// results, a CloudNode means already uploaded, while Overwrite and NodeId describe the
        /// upload target. A response is carried only on the fallthrough at the end.
        /// </summary>
        private async Task<CloudNodeResult> CloudNodeCheck([CanBeNull] Node cloudNode, [NotNull] UploadRecord uploadRecord, bool allowOverwrite)
        {
            // The id of a database-found node takes precedence over the record's id.
            var nodeId = cloudNode?.NodeId ?? uploadRecord.NodeId;
            var md5 = uploadRecord.PrecomputedMd5;
            var path = uploadRecord.Path;
            var retryTimerStart = uploadRecord.RetryTimerStart;
            AmazonHttpResponse<Node> nodeResponse = null;

            // The service is asked only when the database had no node but an id is known. A failed
            // reply leaves cloudNode null, and the reply flows out through the final return.
            if (cloudNode == null && !string.IsNullOrEmpty(nodeId))
            {
                nodeResponse = await _service.GetNode(nodeId).ConfigureAwait(false);

                if (nodeResponse.IsSuccessStatusCode)
                {
                    cloudNode = nodeResponse.Data;
                }
            }

            // Guards are tested top to bottom. An AVAILABLE node is overwritten when the md5 check
            // is suppressed. It is reported as already uploaded when the md5 matches. Otherwise it
            // is overwritten when the caller allows it.
            switch (cloudNode?.Status)
            {
                case "AVAILABLE" when uploadRecord.ShouldSuppressMd5Check():
                    return new CloudNodeResult(null, allowOverwrite, nodeId);
                case "AVAILABLE" when cloudNode.ContentProperties?.MD5 == md5:
                    _logger.Information($"File with path={path} and nodeId={nodeId} has already been uploaded. Skip creating.");
                    return new CloudNodeResult(cloudNode, false, null);
                case "AVAILABLE":
                    return new CloudNodeResult(null, allowOverwrite, nodeId);
                // A PENDING node whose retry timer started more than the configured number of
                // seconds ago is re-fetched. With a 600-second setting and a timer started 20
                // minutes ago, this branch runs. If the node is now AVAILABLE it is accepted
                // without comparing the md5.
                case "PENDING" when retryTimerStart.HasValue &&
                                    retryTimerStart.Value.AddSeconds(_appSettings.PendingNodeNeedsCompletionAbortRetryInSeconds) < DateTimeOffset.Now:
                    {
                        nodeResponse = await _service.GetNode(nodeId).ConfigureAwait(false);
                        if ((cloudNode = nodeResponse.Data)?.Status == "AVAILABLE")
                        {
                            _logger.Information($"File with path={path} and nodeId={nodeId} has already been uploaded. Skip creating.");
                            return new CloudNodeResult(cloudNode, false, null);
                        }

                        var timespan = DateTimeOffset.Now - retryTimerStart.Value;
                        // The metric value is the elapsed time in whole seconds since the retry
                        // timer started.
                        App.AddHealthMetric(HealthMetrics.NodePendingCreation.AbortingRetryLater, Convert.ToInt64(timespan.TotalSeconds));
                        throw new PendingNodeAbortRetryException(nodeId, timespan);
                    }
                // A trashed or purged node is not reused. The empty result makes the caller create
                // a new node, with no overwrite and no node id.
                case "TRASH":
                case "PURGED":
                    _logger.Information($"Node with id={nodeId} has status={cloudNode.Status} for path={path}. Falling back to re-uploading file...");
                    return new CloudNodeResult(null, false, null);
                // This case follows the timed PENDING case, so an old pending multipart node still
                // aborts. A recent one falls through to upload, where the multipart uploader works
                // from the record's node id.
                case "PENDING" when uploadRecord?.IsMultipartUpload(_appSettings.MultipartUploadMinSizeInBytes) == true:
                    return new CloudNodeResult(null, false, null);
                case "PENDING":
                    {
                        var currentTime = DateTimeOffset.Now;
                        // The metric value is the retry timer's start in ticks, or the current
                        // time's ticks when no timer was set.
                        var retryLaterMetricValue = (retryTimerStart ?? currentTime).Ticks;
                        App.AddHealthMetric(HealthMetrics.NodePendingCreation.RetryLater, retryLaterMetricValue);
                        throw new PendingNodeRetryLaterException(nodeId);
                    }
            }

            // Reached for a missing node or an unrecognized status. The caller starts a plain new
            // upload unless a service reply is attached.
            return new CloudNodeResult(null, false, null, nodeResponse);
        }

        /// <summary>
        /// Emits metrics only and does not affect the upload. Zero-byte files and very large videos
        /// are counted separately.
        /// </summary>
        private void PublishHealthMetricsZeroByteAndOverFiveGigaByteVideoFile(UploadRecord uploadRecord)
        {
            if (uploadRecord.Size == 0)
            {
                App.AddHealthMetric(HealthMetrics.ResumableUploads.ZeroByteFileTotalRequests);
            }
            else if (uploadRecord.ContentType == ContentType.Video && uploadRecord.Size > 5_368_709_120 /*five GiB*/)
            {
                App.AddHealthMetric(HealthMetrics.ResumableUploads.OverFiveGigaByteVideoFileTotalRequests);
            }
        }

        /// <summary>
        /// Resolves any name clash before uploading. For auto-save records, it retries once with
        /// rename when the service reports a name conflict, and the user's schedule setting asks to
        /// save as new.
        /// </summary>
        private async Task<Node> UploadViaSimpleOrLegacyUploader(UploadRecord uploadRecord, HashStream stream, bool tryResume, [CanBeNull] string nodeId,
            bool allowOverwrite, bool overwrite, bool enforceContentVersion, int previousContentVersion, CancellationToken cancellationToken)
        {
            var fso = new ManualUploadFileSystemObject(uploadRecord);
            var localId = uploadRecord.LocalId;
            var parentNodeId = uploadRecord.ParentId;
            var md5 = uploadRecord.PrecomputedMd5;
            var retryTimerStart = uploadRecord.RetryTimerStart;
            var conflictResolution = uploadRecord.GetConflictResolution();
            var suppress = uploadRecord.GetSuppressFileUpload();
            var isLegacyUpload = uploadRecord.IsLegacyUpload(tryResume);
            ConflictResolution nameConflictResolution = ConflictResolution.None;

            // Looks for a FILE with the same name under the parent in the local database. Its
            // presence decides whether the None resolution is an error.
            var destinationNode = _cloudDriveDatabase.GetNodeByNameAndParentIfExists(PathEx.GetFileName(uploadRecord.Path), parentNodeId, "FILE");
            // A re-update or re-upload replaces the file's own node: no name clash.
            nameConflictResolution = destinationNode != null && destinationNode.NodeId == uploadRecord.NodeId && (uploadRecord.UploadType == UploadType.Reupload || uploadRecord.RetryReason == RetryReason.Reupdate)
                ? ConflictResolution.Replace : await _nameConflictStrategy.GetConflictResolution(uploadRecord, destinationNode?.NodeId).ConfigureAwait(false);
            // Each resolution sets overwrite and the service-side conflict mode, and may redirect
            // the target node id.
            switch (nameConflictResolution)
            {
                // The service is asked to rename the new file, so the existing one is left
                // untouched.
                case ConflictResolution.SaveAsNew:
                    overwrite = false;
                    conflictResolution = CloudDriveConflictResolution.Rename;
                    break;
                // Replaces the same-named node. If no such node exists, the node id becomes null.
                case ConflictResolution.Replace:
                    overwrite = true;
                    nodeId = destinationNode?.NodeId;
                    break;
                case ConflictResolution.Ignore:
                    throw new FileSkippedException("Upload PreCheck - FileNameConflict Error - Skipping " + PathEx.ObfuscatePath(uploadRecord.Path));
                // With no resolution chosen, an existing same-named file is an error. Without one,
                // the upload goes ahead as a plain create.
                case ConflictResolution.None:
                    if (destinationNode != null)
                    {
                        App.AddHealthMetricWithPivot(HealthMetrics.NameConflictError.Precheck, ConflictResolution.None);
                        throw new FileUploadNameConflictException("Upload PreCheck - FileNameConflict Error - set the upload record to file conflict error");
                    }

                    overwrite = false;
                    conflictResolution = CloudDriveConflictResolution.None;
                    break;
            }

            AmazonHttpResponse<Node> nodeResponse;
            // The legacy uploader also receives the resume data and allowOverwrite. The final
            // argument is true here, where the stream-based overload passes its throwOnIgnored.
            if (isLegacyUpload)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.ResumableUploads.Count, nameConflictResolution);
                PublishHealthMetricsZeroByteAndOverFiveGigaByteVideoFile(uploadRecord);
                nodeResponse = await _legacyUploader.UploadFile(fso, stream, md5, parentNodeId, tryResume, localId, nodeId,
                   retryTimerStart, allowOverwrite, overwrite, enforceContentVersion, previousContentVersion, conflictResolution, suppress, cancellationToken, true).ConfigureAwait(false);
            }
            else
            {
                App.AddHealthMetricWithPivot(HealthMetrics.SimpleUploads.Count, nameConflictResolution);
                nodeResponse = await _simpleUploader.UploadFile(fso, stream, md5, parentNodeId, overwrite, nodeId, conflictResolution, suppress, cancellationToken).ConfigureAwait(false);
            }

            // The second chance applies only to auto-save records, and only when
            // RetryForNameConflict accepts the reply for this md5. The conflicting node is cached
            // first, so local lookups see it.
            if (uploadRecord.IsAutoSave() && UploadHelper.RetryForNameConflict(nodeResponse, md5))
            {
                Node nameConflictFileNode = nodeResponse.Data;
                if (nameConflictFileNode != null)
                {
                    _cloudDriveDatabase.SaveNode(nameConflictFileNode);
                }

                // The schedule-wide choice decides here, not the per-record strategy used before
                // the first upload.
                var conflictUserResolution = await _nameConflictStrategy.GetScheduleConflictResolution(uploadRecord.ScheduleId).ConfigureAwait(false);
                if (conflictUserResolution == ConflictResolution.Ignore)
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.NameConflictError.Resolved, nameConflictResolution);
                    throw new FileSkippedException("FileNameConflict Error - Skipping " + PathEx.ObfuscatePath(uploadRecord.Path));
                }

                // Only SaveAsNew repeats the upload, with Rename. Any other choice leaves the
                // conflict reply to be handled as a failure below.
                if (conflictUserResolution == ConflictResolution.SaveAsNew)
                {
                    overwrite = false;
                    conflictResolution = CloudDriveConflictResolution.Rename;
                    _logger.Information("MD5 different for nameConflict error - re-upload file with conflictResolution.Rename");
                    if (isLegacyUpload)
                    {
                        nodeResponse = await _legacyUploader.UploadFile(fso, stream, md5, parentNodeId, tryResume, localId, nodeId,
                           retryTimerStart, allowOverwrite, overwrite, enforceContentVersion, previousContentVersion, conflictResolution, suppress, cancellationToken, true).ConfigureAwait(false);
                    }
                    else
                    {
                        nodeResponse = await _simpleUploader.UploadFile(fso, stream, md5, parentNodeId, overwrite, nodeId, conflictResolution, suppress, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            return await HandleNodeResponse(nodeResponse, fso.Path, md5, tryResume, isLegacyUpload).ConfigureAwait(false);
        }

        /// <summary>
        /// A success counts once. A failure is counted with its transfer error as the pivot.
        /// </summary>
        private void RecordUploadResponseMetric(IBaseHttpResponse nodeResponse)
        {
            if (nodeResponse.IsSuccessStatusCode)
            {
                _healthMetricService.AddHealthMetric(HealthMetrics.UploadFunnel.UploadSuccess);
            }
            else
            {
                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.UploadError, nodeResponse.ToTransferError());
            }
        }

        /// <summary>
        /// Checks run in this order: timeout, size limit, over-quota (account info is refreshed
        /// before throwing), and a conflict with a matching md5. Only then is the node unwrapped
        /// and saved, and an unfinished resumable upload reported.
        /// </summary>
        private async Task<Node> HandleNodeResponse(AmazonHttpResponse<Node> nodeResponse, string fsoPath, string md5, bool tryResume, bool isLegacyUpload)
        {
            RecordUploadResponseMetric(nodeResponse);

            if (nodeResponse.StatusCode == HttpStatusCode.RequestTimeout)
            {
                throw new RequestTimeoutException();
            }

            if (nodeResponse.ErrorType == "FileSizeTooLarge")
            {
                throw new FileSizeTooLargeException();
            }

            if (nodeResponse.IsErrorTypeOverquota())
            {
                await _accountService.UpdateAccountInfo().ConfigureAwait(false);
                throw new FileOverQuotaException();
            }

            var node = nodeResponse.Data;

            // A conflict whose node has the same md5 means the content is already there. The node
            // is cached and FileIgnoredException is thrown, on this path always, unlike the
            // stream-based handler.
            if (nodeResponse.StatusCode == HttpStatusCode.Conflict)
            {
                if (node?.ContentProperties?.MD5 == md5)
                {
                    if (isLegacyUpload)
                    {
                        App.AddHealthMetric(HealthMetrics.ResumableUploads.NameConflictSkip);
                    }
                    else
                    {
                        App.AddHealthMetric(HealthMetrics.SimpleUploads.NameConflictSkip);
                    }

                    // File already exists in CloudDrive so we skip it
                    const string pendingMessage = "MD5 matches or already exists for file with path {0} in CloudDrive. Skip creating.";
                    var message = string.Format(pendingMessage, fsoPath);
                    _logger.Information(message);
                    // Setting the status to OK lets ReturnOrThrowExceptionOnFailure return the
                    // conflicting node instead of throwing.
                    nodeResponse.StatusCode = HttpStatusCode.OK;
                    node = nodeResponse.ReturnOrThrowExceptionOnFailure();
                    if (node != null)
                    {
                        _cloudDriveDatabase.SaveNode(node);
                    }

                    throw new FileIgnoredException(message, node);
                }
            }

            node = nodeResponse.ReturnOrThrowExceptionOnFailure();

            if (node != null)
            {
                _cloudDriveDatabase.SaveNode(node);
            }

            // A 202 Accepted reply to a resumable attempt means the upload is not yet complete.
            // The node is already saved, so a later pass can find it and finish the upload.
            var retryLater = tryResume && node != null && nodeResponse?.StatusCode == HttpStatusCode.Accepted;
            if (retryLater)
            {
                throw new ResumableFileNeedsCompletionException(node);
            }

            return node;
        }

        /// <summary>
        /// Allows the upload outright when account info has never been fetched, when everything is
        /// unlimited, or when photos are unlimited and the path is an image type. Only the last
        /// branch reserves quota, so a true result from the earlier branches holds no reservation.
        /// </summary>
        public bool CanUploadFile([NotNull] IFileSystemObject fileSystemObject, long existingSize = 0)
        {
            if (fileSystemObject == null)
            {
                throw new ArgumentNullException(nameof(fileSystemObject));
            }

            if (!_accountInfo.AccountInfoLastUpdated.HasValue)
            {
                return true;
            }

            if (_accountInfo.HasUnlimitedEverything)
            {
                return true;
            }

            if (_accountInfo.HasUnlimitedPhotos && SupportedMimeMapping.IsImageType(fileSystemObject.Path))
            {
                return true;
            }

            if (HasEnoughQuota(fileSystemObject, existingSize))
            {
                return true;
            }

            return false;
        }

        private bool HasEnoughQuota(IFileSystemObject fileSystemObject, long existingSize = 0)
        {
            // Charges only the difference from the existing size. A 50-byte file with existingSize
            // 0 reserves 50 bytes.
            var size = fileSystemObject.Size - existingSize;

            if (_quotaManager.TryReserveQuota(size, fileSystemObject.Path))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The CloudNodeCheck used by the stream-based upload. Unlike the record version, it has no
        /// multipart case, so every PENDING node inside the time window throws
        /// PendingNodeRetryLaterException.
        /// </summary>
        private async Task<CloudNodeResult> CloudNodeCheck(Node cloudNode, string fsoPath, string nodeId, string md5, bool allowOverwrite, DateTimeOffset? retryTimerStart, bool suppressMd5Check)
        {
            AmazonHttpResponse<Node> nodeResponse = null;

            if (cloudNode == null && !string.IsNullOrEmpty(nodeId))
            {
                nodeResponse = await _service.GetNode(nodeId).ConfigureAwait(false);

                if (nodeResponse.IsSuccessStatusCode)
                {
                    cloudNode = nodeResponse.Data;
                }
            }

            switch (cloudNode?.Status)
            {
                case "AVAILABLE":
                    if (suppressMd5Check)
                    {
                        return new CloudNodeResult(null, allowOverwrite, nodeId);
                    }
                    if (cloudNode?.ContentProperties?.MD5 == md5)
                    {
                        // File already exists in CloudDrive so we skip it
                        _logger.Information($"File with path={fsoPath} and nodeId={nodeId} has already been uploaded. Skip creating.");
                        return new CloudNodeResult(cloudNode, false, null);
                    }
                    return new CloudNodeResult(null, allowOverwrite, nodeId);

                case "PENDING":
                    // The same time window as the record version: once the retry timer is older
                    // than the configured seconds, the node is re-fetched and either accepted as
                    // AVAILABLE or the retry is aborted.
                    if (retryTimerStart.HasValue && retryTimerStart.Value.AddSeconds(_appSettings.PendingNodeNeedsCompletionAbortRetryInSeconds) < DateTimeOffset.Now)
                    {
                        nodeResponse = await _service.GetNode(nodeId).ConfigureAwait(false);
                        if ((cloudNode = nodeResponse.Data)?.Status == "AVAILABLE")
                        {
                            _logger.Information($"File with path={fsoPath} and nodeId={nodeId} has already been uploaded. Skip creating.");
                            return new CloudNodeResult(cloudNode, false, null);
                        }

                        var timespan = DateTimeOffset.Now - retryTimerStart.Value;
                        App.AddHealthMetric(HealthMetrics.NodePendingCreation.AbortingRetryLater, Convert.ToInt64(timespan.TotalSeconds));
                        throw new PendingNodeAbortRetryException(nodeId, timespan);
                    }
                    else
                    {
                        var currentTime = DateTimeOffset.Now;
                        var retryLaterMetricValue = (retryTimerStart ?? currentTime).Ticks;
                        App.AddHealthMetric(HealthMetrics.NodePendingCreation.RetryLater, retryLaterMetricValue);
                        throw new PendingNodeRetryLaterException(nodeId);
                    }

                case "TRASH":
                case "PURGED":
                    _logger.Information($"Node with id={nodeId} has status={cloudNode.Status} for path={fsoPath}. Falling back to re-uploading file...");
                    return new CloudNodeResult(null, false, null);
            }

            return new CloudNodeResult(null, false, null, nodeResponse);
        }

        /// <summary>
        /// The parameter-based pre-check. It keeps a node id found by local id only in a local
        /// variable and matches by fso.Name rather than the path's file name. When content is
        /// already present, it returns the node instead of throwing, unless throwOnIgnored is set.
        /// </summary>
        private async Task<CloudNodeResult> PreUploadCheck(IFileSystemObject fso, HashStream stream, string parentNodeId, string nodeId,
            string md5, string localId, DateTimeOffset? retryTimerStart, bool allowOverwrite, bool forceNodeIdLookupUsingLocalId, bool throwOnIgnored,
            SuppressFileUpload? suppress, bool suppressMd5Check)
        {
            if (forceNodeIdLookupUsingLocalId && string.IsNullOrEmpty(nodeId) && !string.IsNullOrEmpty(localId))
            {
                App.AddHealthMetric(HealthMetrics.CloudDriveService.GetNodeIdForLocalId);

                var nodeIdResponse = await _service.GetNodeIdForLocalId((localId + md5).ToHashString()).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
                nodeId = nodeIdResponse?.Data?.NodeId;
            }

            Node cloudNode = nodeId == null
                ? _cloudDriveDatabase.GetNodeByNameAndParentIfExists(fso.Name, parentNodeId, "FILE")
                : _cloudDriveDatabase.GetNodeByNodeId(nodeId);

            // No need to upload it if md5 hash's are the same
            var isPlainAvailableUpload = cloudNode?.ContentProperties?.MD5 == md5 && cloudNode?.Status == "AVAILABLE";

            if (!isPlainAvailableUpload && suppress != SuppressFileUpload.Deduplication)
            {
                // Check if md5 hash exist somewhere else
                Node matchingMd5Cachedmd5CheckedNode = _cloudDriveDatabase.GetNodeByMd5(md5);

                isPlainAvailableUpload = matchingMd5Cachedmd5CheckedNode != null;

                // Inject into the cloudNode if the path matches
                cloudNode = cloudNode ?? matchingMd5Cachedmd5CheckedNode;
            }

            if (isPlainAvailableUpload && !suppressMd5Check)
            {
                var ignoreMessage = $"MD5 matches for file with path {fso.Path} in the database. Skip creating.";

                _logger.Information(ignoreMessage, fso.Path);

                if (throwOnIgnored)
                {
                    throw new FileIgnoredException(ignoreMessage, cloudNode);
                }

                // The returned node makes UploadFile cache it and return it as the upload result.
                return new CloudNodeResult(cloudNode, false, null);
            }

            if (_customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary || !_customerSettings.HasCustomerSeenApplePhotosDuplicatesPrompt)
            {
                if (fso is ManualUploadFileSystemObject manualFso && manualFso.DatabaseRecord.PhotoLibraryPath != null && fso.Path.EndsWith(".heic", StringComparison.OrdinalIgnoreCase))
                {
                    var firstTwoBytes = new byte[2];
                    stream.Read(firstTwoBytes, 0, firstTwoBytes.Length);
                    if (firstTwoBytes.IsJpegBom())
                    {
                        throw new FileIgnoredForPotientialDuplicationException("Ignoring upload since this could be a potential duplicate of file uploaded by the iOS app");
                    }
                }
            }

            if (!suppressMd5Check)
            {
                var existingSize = allowOverwrite ? cloudNode?.ContentProperties.Size ?? 0 : 0;

                if (!CanUploadFile(fso, existingSize))
                {
                    _eventService.Publish(new AccountStateEvent(AccountState.OverQuota));
                    _logger.Error("file {0} puts the account over quota.", fso.Path);

                    throw new FileOverQuotaException();
                }
            }

            // The id of a found node takes precedence over the supplied one.
            CloudNodeResult result = await CloudNodeCheck(cloudNode, fso.Path, (cloudNode != null ? cloudNode.NodeId : null) ?? nodeId, md5, allowOverwrite, retryTimerStart, suppressMd5Check).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// The stream-based upload. It validates its four required arguments, takes the size from
        /// stream.Length, runs the parameter-based pre-check, and then picks the legacy or simple
        /// uploader. Resuming happens only when the caller passes allowResume and a local id.
        /// </summary>
        [NotNull]
        public async Task<Node> UploadFile([NotNull] IFileSystemObject fso, [NotNull] HashStream stream, [NotNull] string parentNodeId, [NotNull] string md5, CloudDriveConflictResolution conflictResolution = CloudDriveConflictResolution.None, SuppressFileUpload? suppress = null,
            CancellationToken cancellationToken = default, bool allowOverwrite = false, bool allowResume = false, string localId = null, DateTimeOffset? retryTimerStart = null, bool throwOnIgnored = false, string nodeId = null, bool enforceContentVersion = false, int previousContentVersion = 0,
            bool forceNodeIdLookupUsingLocalId = false, bool suppressMd5Check = false)
        {
            if (fso == null)
            {
                throw new ArgumentNullException(nameof(fso));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (parentNodeId == null)
            {
                throw new ArgumentNullException(nameof(parentNodeId));
            }

            if (md5 == null)
            {
                throw new ArgumentNullException(nameof(md5));
            }

            var fileSize = stream.Length;

            if (fileSize > _appSettings.CloudDriveServiceUploadMaxFileSizeInBytes)
            {
                throw new FileSizeTooLargeException();
            }

            CloudNodeResult result = await PreUploadCheck(fso, stream, parentNodeId, nodeId, md5, localId, retryTimerStart, allowOverwrite, forceNodeIdLookupUsingLocalId, throwOnIgnored, suppress, suppressMd5Check).ConfigureAwait(false);

            if (result.CloudNode != null)
            {
                _cloudDriveDatabase.SaveNode(result.CloudNode);
                _logger.Information($"PreUpload check success, {result.CloudNode}");
                return result.CloudNode;
            }

            AmazonHttpResponse<Node> nodeResponse = result.Response;

            // Resuming needs an explicit allowResume, a non-null local id, a seekable stream, the
            // setting switched on, and a size strictly above the minimum.
            var tryResume = (allowResume && localId != null && stream.CanSeek && _appSettings.ResumableUploadsEnabled && fileSize > _appSettings.ResumableUploadsMinSizeInBytes);
            var isLegacyUpload = tryResume || fileSize == 0;    // zero byte uploads must go through the legacy code path

            if (nodeResponse != null)
            {
                return await HandleNodeResponseSync(nodeResponse, fso.Path, md5, throwOnIgnored, tryResume).ConfigureAwait(false);
            }

            // The legacy uploader gets result.Overwrite and allowOverwrite as separate arguments.
            // The simple uploader below gets only their conjunction.
            if (isLegacyUpload)
            {
                nodeResponse = await _legacyUploader.UploadFile(fso, stream, md5, parentNodeId, tryResume, localId, result.NodeId,
                    retryTimerStart, allowOverwrite, result.Overwrite, enforceContentVersion, previousContentVersion, conflictResolution, suppress, cancellationToken, throwOnIgnored).ConfigureAwait(false);
            }
            else
            {
                var overwrite = allowOverwrite && result.Overwrite;
                nodeResponse = await _simpleUploader.UploadFile(fso, stream, md5, parentNodeId, overwrite, result.NodeId, conflictResolution, suppress, cancellationToken).ConfigureAwait(false);
            }

            return await HandleNodeResponseSync(nodeResponse, fso.Path, md5, throwOnIgnored, tryResume).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike HandleNodeResponse, this handler records no upload metric. It also treats
        /// MD5_DUPLICATE and DuplicatesConflictError conflicts as already present, and it returns
        /// the existing node unless throwOnIgnored is set.
        /// </summary>
        private async Task<Node> HandleNodeResponseSync(AmazonHttpResponse<Node> nodeResponse, string fsoPath, string md5, bool throwOnIgnored, bool tryResume)
        {
            if (nodeResponse.StatusCode == HttpStatusCode.RequestTimeout)
            {
                throw new RequestTimeoutException();
            }

            if (nodeResponse.ErrorType == "FileSizeTooLarge")
            {
                throw new FileSizeTooLargeException();
            }

            if (nodeResponse.IsErrorTypeOverquota())
            {
                await _accountService.UpdateAccountInfo().ConfigureAwait(false);
                throw new FileOverQuotaException();
            }

            var node = nodeResponse.Data;

            if (nodeResponse.StatusCode == HttpStatusCode.Conflict)
            {
                if (node?.ContentProperties?.MD5 == md5 || nodeResponse.ErrorType == "MD5_DUPLICATE" || nodeResponse.ErrorType == "DuplicatesConflictError")
                {
                    // File already exists in CloudDrive so we skip it
                    const string pendingMessage = "MD5 matches or already exists for file with path {0} in CloudDrive. Skip creating.";
                    var message = string.Format(pendingMessage, fsoPath);
                    _logger.Information(message);
                    // Setting the status to OK lets the unwrap return the existing node so it can
                    // be cached.
                    nodeResponse.StatusCode = HttpStatusCode.OK;
                    node = nodeResponse.ReturnOrThrowExceptionOnFailure();
                    if (node != null)
                    {
                        _cloudDriveDatabase.SaveNode(node);
                    }

                    if (throwOnIgnored)
                    {
                        throw new FileIgnoredException(message, node);
                    }

                    return node;
                }
            }

            // A node from this error reply is saved locally as TRASH before the failure check. A
            // later database lookup then finds a TRASH status, and CloudNodeCheck falls back to a
            // fresh upload.
            if (nodeResponse.ErrorType == "StatusCanOnlyBeUpdatedFromPendingToAvailable" && node != null)
            {
                node.Status = "TRASH";
                _cloudDriveDatabase.SaveNode(node);
            }

            node = nodeResponse.ReturnOrThrowExceptionOnFailure();

            if (node != null)
            {
                _cloudDriveDatabase.SaveNode(node);
            }

            // A 202 Accepted reply on a resumable attempt signals incomplete content. The node is
            // already saved for a later completion pass.
            var retryLater = tryResume && node != null && nodeResponse?.StatusCode == HttpStatusCode.Accepted;
            if (retryLater)
            {
                throw new ResumableFileNeedsCompletionException(node);
            }

            return node;
        }

        #endregion
    }
}
