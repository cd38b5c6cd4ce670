/*
 * Two storage contracts. ICloudDriveService returns an AmazonHttpResponse from each call, typed
 * where a body is expected, except GetChanges, which returns an observable of responses. Node
 * calls take node IDs plus optional paging, filter and sort arguments. ICloudDriveStorageService
 * instead takes IFileSystemObject or UploadRecord inputs and returns Node values directly, with
 * many optional upload switches.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.ContentProps.Model;
using Amazon.CloudDrive.Services.ReUpdate.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services;

public interface ICloudDriveService
{
    /// <summary>
    /// Carries GetEndpointsResponse values; GetEndpoints itself is marked Obsolete, so external
    /// calls to it are flagged.
    /// </summary>
    IObservable<GetEndpointsResponse> EndpointsChanging { get; }

    Task<AmazonHttpResponse> SetupAccount();

    Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo();

    Task<AmazonHttpResponse<GetPreferencesResponse>> GetPreferences();

    [Obsolete("GetEndpoints is intended to be called internally, there is no known reason to call it externally.")]
    Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints();

    Task<AmazonHttpResponse<GetUsageResponse>> GetUsage();

    Task<AmazonHttpResponse<SetupSourceResponse>> SetupSource(SetupSourceRequest requestObj);

    /// <summary>
    /// Returns an observable rather than a Task, so a single call can emit several responses. Every
    /// argument is optional, with a null checkpoint by default and continueToEnd defaulting to
    /// true.
    /// </summary>
    IObservable<AmazonHttpResponse<GetChangesResponse>> GetChanges(string checkpoint = null, int? limit = null,
        int? chunkSize = null, int? maxNodes = null, bool? includePurged = null, bool continueToEnd = true);

    Task<AmazonHttpResponse<Node>> SetFileMetadata(string nodeId, CloudDriveFileMetadata metadata);

    /// <summary>
    /// byteFrom and byteTo are nullable bounds, both null by default; the body arrives as an
    /// ObservableStream and the call can be cancelled.
    /// </summary>
    Task<AmazonHttpResponse<ObservableStream>> DownloadFile(string nodeId, long? byteFrom = null, long? byteTo = null,
        CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// TResult must be a Node implementing IUploadConflictNode with a parameterless constructor,
    /// the same constraint the overwrite, resume and upload calls share.
    /// </summary>
    Task<AmazonHttpResponse<TResult>> CreateFile<TResult>(CloudDriveFileMetadata metadata, Stream stream,
        string localId = null, SuppressFileUpload? suppress = null, CancellationToken cancellationToken = default) where TResult : Node, IUploadConflictNode, new();

    /// <summary>
    /// md5 is required here; enforceContentVersion defaults to false and previousContentVersion to
    /// 0.
    /// </summary>
    Task<AmazonHttpResponse<TResult>> OverwriteFile<TResult>(CloudDriveFileMetadata metadata, string nodeId,
        Stream stream, string md5, bool enforceContentVersion = false, int previousContentVersion = 0, CancellationToken cancellationToken = default) where TResult : Node, IUploadConflictNode, new();

    /// <summary>
    /// Takes a GetNodeResumeResponse, the type GetNodeResume returns, together with the stream and
    /// its md5.
    /// </summary>
    Task<AmazonHttpResponse<TResult>> ResumeFile<TResult>(GetNodeResumeResponse resumeInfo, Stream stream, string md5, CancellationToken cancellationToken = default) where TResult : Node, IUploadConflictNode, new();

    Task<AmazonHttpResponse<TResult>> UploadFile<TResult>(UploadRequest metadata, Stream rawStream, string md5, CancellationToken cancellationToken = default) where TResult : Node, IUploadConflictNode, new();

    Task<AmazonHttpResponse<Node>> SetFolderMetadata(string nodeId, CloudDriveFolderMetadata metadata);

    Task<AmazonHttpResponse<Node>> CreateFolder(CloudDriveFolderMetadata metadata, string localId = null);

    /// <summary>
    /// Filter, paging, sort, asset mapping and temp link arguments are all optional; ListChildren
    /// differs from ListNodes only by its required parent node ID.
    /// </summary>
    Task<AmazonHttpResponse<ListChildrenResponse>> ListChildren(string parentNodeId, string filters = null,
        string startToken = null, string sort = null, int? limit = null, string assetMapping = null, bool? tempLink = null);

    Task<AmazonHttpResponse<ListNodesResponse>> ListNodes(string filters = null, string startToken = null,
        string sort = null, int? limit = null, string assetMapping = null, bool? tempLink = null);

    /// <summary>
    /// Paged by start token, with the limit defaulting to 200.
    /// </summary>
    Task<AmazonHttpResponse<NodeIdListResponse>> GetReupdateList(string startToken = null, int limit = 200);

    /// <summary>
    /// Only nodeId is required; the owner, view box, fit, crop and quality arguments are optional.
    /// </summary>
    Task<AmazonHttpResponse<ObservableStream>> DownloadThumbnail(string nodeId, string ownerId = null, string viewBox = null,
        string fit = null, string cropOffset = null, string cropSize = null, int? quality = null);

    Task<AmazonHttpResponse<GetNodeIdForLocalIdResponse>> GetNodeIdForLocalId(string localId);

    Task<AmazonHttpResponse<Node>> GetNode(string nodeId);
    /// <summary>
    /// resumeIdType says whether id is read as a NodeId (0) or a LocalId (1).
    /// </summary>
    Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume(string id, CloudDriveIdType resumeIdType);

    /// <summary>
    /// recurse defaults to true here and in TrashNode.
    /// </summary>
    Task<AmazonHttpResponse> DeleteNode(string nodeId, bool recurse = true);

    Task<AmazonHttpResponse<Node>> PatchNode(string nodeId, INodeChange nodeChanges);

    /// <summary>
    /// Needs both the source and destination parent IDs. Conflict resolution is None, Rename or
    /// RenameExisting, values 0 to 2.
    /// </summary>
    Task<AmazonHttpResponse<Node>> MoveNode(string fromParentId, string toParentId, string nodeId,
        CloudDriveConflictResolution conflictResolution);

    Task<AmazonHttpResponse<Node>> TrashNode(string nodeId, bool recurse = true);

    Task<AmazonHttpResponse<Node>> RestoreTrashedNode(string nodeId);

    /// <summary>
    /// Sort order defaults to Descending; the optional limit is a uint.
    /// </summary>
    Task<AmazonHttpResponse<SearchKeyResponse>> GetSearchKey(SearchContext searchContext, string filter = null,
        SortOrder sortOrder = SortOrder.Descending, uint? limit = null);
}

public interface ICloudDriveStorageService
{
    Task<Node> GetRootFolder();

    /// <summary>
    /// Two CreateFolder overloads, one from an IFileSystemObject and one from a bare name with
    /// optional dates. Both default throwOnIgnored and forceNetwork to false and labels to null.
    /// </summary>
    Task<Node> CreateFolder(IFileSystemObject fileSystemObject, string parentNodeId, bool throwOnIgnored = false, System.Collections.Generic.List<string> labels = null, bool forceNetwork = false);

    Task<Node> CreateFolder(string name, string parentNodeId, DateTimeOffset? createdDate = null,
        DateTimeOffset? modifiedDate = null, bool throwOnIgnored = false, System.Collections.Generic.List<string> labels = null, bool forceNetwork = false);

    /// <summary>
    /// Only fso, stream, parentNodeId and md5 are required. Every later switch defaults off (false,
    /// null or 0), and conflict resolution defaults to None.
    /// </summary>
    Task<Node> UploadFile(IFileSystemObject fso, HashStream stream, string parentNodeId, string md5,
        CloudDriveConflictResolution conflictResolution = CloudDriveConflictResolution.None,
        SuppressFileUpload? suppress = null, CancellationToken cancellationToken = default, bool allowOverwrite = false,
        bool allowResume = false, string localId = null, DateTimeOffset? retryTimerStart = null,
        bool throwOnIgnored = false, string nodeId = null, bool enforceContentVersion = false, int previousContentVersion = 0, bool forceNodeIdLookupUsingLocalId = false, bool suppressMd5Check = false);

    /// <summary>
    /// This overload takes an UploadRecord and requires every remaining argument, including the
    /// cancellation token.
    /// </summary>
    Task<Node> UploadFile(UploadRecord uploadRecord, HashStream stream, bool allowOverwrite, bool enforceContentVersion,
        int previousContentVersion, CancellationToken cancellationToken);

    /// <summary>
    /// Synchronous check; existingSize defaults to 0.
    /// </summary>
    bool CanUploadFile(IFileSystemObject fileSystemObject, long existingSize = 0);
}
