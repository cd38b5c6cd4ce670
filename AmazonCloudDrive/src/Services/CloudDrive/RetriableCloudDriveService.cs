/*
 * Wraps a CloudDriveService behind ICloudDriveService. Most request methods hand Retriable a
 * lambda that calls the same method on _base. The endpoint members, the GetChanges feed, the
 * content downloads and the four upload calls go straight to _base instead. The only state is the
 * _base reference, and each call passes its arguments through unchanged.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.ReUpdate.Model;
using Amazon.CloudDrive.Services.ContentProps.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The ICloudDriveService the app uses: every call of CloudDriveService goes through the retry
    /// and back-off rules of the base class. Calls that send a caller's stream or hand back an open
    /// stream are passed through once, since a spent stream cannot be sent again.
    /// </summary>
    public sealed class RetriableCloudDriveService : RetriableCloudDriveServiceBase, ICloudDriveService
    {
        /// <summary>
        /// This is the single instance that does the HTTP work. It is never replaced after
        /// construction.
        /// </summary>
        private readonly CloudDriveService _base;

        public RetriableCloudDriveService(CloudDriveService @base,
            IAppSettings appSettings,
            Serilog.ILogger logger,
            INetworkDetector network,
            IAppStatus appStatus)
            : base(appSettings, logger, network, appStatus)
        {
            // A missing service fails here, at construction, instead of as a
            // NullReferenceException on the first call.
            _base = @base ?? throw new ArgumentNullException(nameof(@base));
        }

        /// <summary>
        /// This exposes the base's own observable, so subscribers see the same endpoint changes as
        /// the wrapped service.
        /// </summary>
        public IObservable<GetEndpointsResponse> EndpointsChanging => _base.EndpointsChanging;

        /// <summary>
        /// Retriable gets a factory rather than a started Task. That lets it call _base again for
        /// each attempt it makes.
        /// </summary>
        public Task<AmazonHttpResponse> SetupAccount() => Retriable(() => _base.SetupAccount());

        public Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo() => Retriable(() => _base.GetAccountInfo());

        public Task<AmazonHttpResponse<GetPreferencesResponse>> GetPreferences() => Retriable(() => _base.GetPreferences());

        /// <summary>
        /// This call is not wrapped in Retriable, and any other caller gets the Obsolete warning.
        /// </summary>
        [Obsolete("GetEndpoints is intended to be called internally, there is no known reason to call it externally.")]
        public Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints() => _base.GetEndpoints();

        public Task<AmazonHttpResponse<GetUsageResponse>> GetUsage() => Retriable(() => _base.GetUsage());

        /// <summary>
        /// The lambda captures requestObj, so each attempt sends the same request object.
        /// </summary>
        public Task<AmazonHttpResponse<SetupSourceResponse>> SetupSource(SetupSourceRequest requestObj) =>
            Retriable(() => _base.SetupSource(requestObj));

        /// <summary>
        /// The paged feed is returned as it is, without Retriable. A failed page ends the
        /// subscription, and CloudDriveGetChangesWorker then starts its next pass from the stored
        /// checkpoint.
        /// </summary>
        public IObservable<AmazonHttpResponse<GetChangesResponse>> GetChanges(string checkpoint = null, int? limit = null,
            int? chunkSize = null, int? maxNodes = null, bool? includePurged = null, bool continueToEnd = true) =>
            _base.GetChanges(checkpoint, limit, chunkSize, maxNodes, includePurged, continueToEnd);

        public Task<AmazonHttpResponse<Node>> SetFileMetadata(string nodeId, CloudDriveFileMetadata metadata) =>
            Retriable(() => _base.SetFileMetadata(nodeId, metadata));

        /// <summary>
        /// This returns the base's open download stream directly. The byte range and cancellation
        /// token go through as given.
        /// </summary>
        public Task<AmazonHttpResponse<ObservableStream>> DownloadFile(string nodeId, long? byteFrom = null, long? byteTo = null,
            CancellationToken cancellationToken = default) =>
            _base.DownloadFile(nodeId, byteFrom, byteTo, cancellationToken);

        /// <summary>
        /// This is a single attempt: the caller's stream is read once by _base. A failure reaches
        /// the caller, who must supply a fresh stream to try again.
        /// </summary>
        public Task<AmazonHttpResponse<TResult>> CreateFile<TResult>(CloudDriveFileMetadata metadata, Stream stream,
            string localId = null, SuppressFileUpload? suppress = null, CancellationToken cancellationToken = default)
            where TResult : Node, IUploadConflictNode, new() =>
            _base.CreateFile<TResult>(metadata, stream, localId, suppress, cancellationToken);

        /// <summary>
        /// enforceContentVersion and previousContentVersion pass through unchanged, so any version
        /// check is decided by _base in this single attempt.
        /// </summary>
        public Task<AmazonHttpResponse<TResult>> OverwriteFile<TResult>(CloudDriveFileMetadata metadata, string nodeId,
            Stream stream, string md5, bool enforceContentVersion = false, int previousContentVersion = 0,
            CancellationToken cancellationToken = default) where TResult : Node, IUploadConflictNode, new() =>
            _base.OverwriteFile<TResult>(metadata, nodeId, stream, md5, enforceContentVersion, previousContentVersion, cancellationToken);

        /// <summary>
        /// resumeInfo has the type GetNodeResume returns. GetNodeResume is retried, but the
        /// stream-sending resume is not.
        /// </summary>
        public Task<AmazonHttpResponse<TResult>> ResumeFile<TResult>(GetNodeResumeResponse resumeInfo, Stream stream, string md5,
            CancellationToken cancellationToken = default) where TResult : Node, IUploadConflictNode, new() =>
            _base.ResumeFile<TResult>(resumeInfo, stream, md5, cancellationToken);

        public Task<AmazonHttpResponse<TResult>> UploadFile<TResult>(UploadRequest metadata, Stream rawStream, string md5,
            CancellationToken cancellationToken = default) where TResult : Node, IUploadConflictNode, new() =>
            _base.UploadFile<TResult>(metadata, rawStream, md5, cancellationToken);

        public Task<AmazonHttpResponse<Node>> SetFolderMetadata(string nodeId, CloudDriveFolderMetadata metadata) =>
            Retriable(() => _base.SetFolderMetadata(nodeId, metadata));

        public Task<AmazonHttpResponse<Node>> CreateFolder(CloudDriveFolderMetadata metadata, string localId = null) =>
            Retriable(() => _base.CreateFolder(metadata, localId));

        /// <summary>
        /// Paging parameters such as startToken and limit are captured once. Every attempt
        /// therefore asks for the same page.
        /// </summary>
        public Task<AmazonHttpResponse<ListChildrenResponse>> ListChildren(string parentNodeId, string filters = null,
            string startToken = null, string sort = null, int? limit = null, string assetMapping = null, bool? tempLink = null) =>
            Retriable(() => _base.ListChildren(parentNodeId, filters, startToken, sort, limit, assetMapping, tempLink));

        public Task<AmazonHttpResponse<ListNodesResponse>> ListNodes(string filters = null, string startToken = null,
            string sort = null, int? limit = null, string assetMapping = null, bool? tempLink = null) =>
            Retriable(() => _base.ListNodes(filters, startToken, sort, limit, assetMapping, tempLink));

        /// <summary>
        /// The default page size of 200 applies when the caller gives no limit.
        /// </summary>
        public Task<AmazonHttpResponse<NodeIdListResponse>> GetReupdateList(string startToken = null, int limit = 200) =>
            Retriable(() => _base.GetReupdateList(startToken, limit));

        /// <summary>
        /// The thumbnail comes back as an open stream, so it gets a single attempt like
        /// DownloadFile.
        /// </summary>
        public Task<AmazonHttpResponse<ObservableStream>> DownloadThumbnail(string nodeId, string ownerId = null, string viewBox = null,
            string fit = null, string cropOffset = null, string cropSize = null, int? quality = null) =>
            _base.DownloadThumbnail(nodeId, ownerId, viewBox, fit, cropOffset, cropSize, quality);

        public Task<AmazonHttpResponse<GetNodeIdForLocalIdResponse>> GetNodeIdForLocalId(string localId) =>
            Retriable(() => _base.GetNodeIdForLocalId(localId));

        public Task<AmazonHttpResponse<Node>> GetNode(string nodeId) => Retriable(() => _base.GetNode(nodeId));

        public Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume(string id, CloudDriveIdType resumeIdType) =>
            Retriable(() => _base.GetNodeResume(id, resumeIdType));

        /// <summary>
        /// recurse defaults to true, so a folder delete reaches its children unless the caller
        /// passes false.
        /// </summary>
        public Task<AmazonHttpResponse> DeleteNode(string nodeId, bool recurse = true) =>
            Retriable(() => _base.DeleteNode(nodeId, recurse));

        public Task<AmazonHttpResponse<Node>> PatchNode(string nodeId, INodeChange nodeChanges) =>
            Retriable(() => _base.PatchNode(nodeId, nodeChanges));

        /// <summary>
        /// Named arguments bind the two parent ids by name. Swapping them in this signature or in
        /// the base's cannot silently move the node the wrong way.
        /// CloudDriveConflictResolution.None maps to no service value through GetServiceValue.
        /// </summary>
        public Task<AmazonHttpResponse<Node>> MoveNode(string fromParentId, string toParentId, string nodeId,
            CloudDriveConflictResolution conflictResolution) =>
            Retriable(() => _base.MoveNode(toParentId: toParentId, fromParentId: fromParentId, nodeId: nodeId, conflictResolutionType: conflictResolution));

        public Task<AmazonHttpResponse<Node>> TrashNode(string nodeId, bool recurse = true) =>
            Retriable(() => _base.TrashNode(nodeId, recurse));

        public Task<AmazonHttpResponse<Node>> RestoreTrashedNode(string nodeId) =>
            Retriable(() => _base.RestoreTrashedNode(nodeId));

        /// <summary>
        /// The default order is Descending, and a null limit leaves the page size to _base.
        /// </summary>
        public Task<AmazonHttpResponse<SearchKeyResponse>> GetSearchKey(SearchContext searchContext, string filter = null,
            SortOrder sortOrder = SortOrder.Descending, uint? limit = null) =>
            Retriable(() => _base.GetSearchKey(searchContext, filter, sortOrder, limit));
    }
}
