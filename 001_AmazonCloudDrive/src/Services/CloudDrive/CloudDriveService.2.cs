namespace Amazon.CloudDrive.Services.CloudDrive;

using Autofac.Features.OwnedInstances;
using Helpers;
using JetBrains.Annotations;
using Model;
using Newtonsoft.Json;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Enumerations;
using Net.Http;
using Abstract;
using Autofac;
using Common;
using Common.Abstract;
using Common.Implementation;
using CrossCutting.DependencyInjection;
using CrossCutting.UnifiedLogger;
using Extensions;
using Services;
using Splat;

public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsService
{
    #region Properties

    private ICustomerSettings CustomerSettings
    {
        get
        {
            // A null result is not cached, so a failed lookup is retried on the next access.
            if (_customerSettings == null)
            {
                _customerSettings = _customerSettingsMutable.TryInvoke();
            }
            return _customerSettings;
        }
    }

    /// <summary>
    /// Resolved from the service locator on first use; a null result is not cached and the lookup
    /// repeats.
    /// </summary>
    private ICloudDriveService InternalCloudDriveService
        => _internalCloudDriveService ??= Locator.Current.GetService<ICloudDriveService>();

    #endregion
    #region Metadata

    public async Task<AmazonHttpResponse<Node>> GetNode([NotNull] string nodeId)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        // Every node option is requested on the single-node read.
        var path = await GetContentUrl("nodes/" + nodeId);

        path = path.AppendQueryParams(CloudDriveNodeOptions.AllOptions);
        return await path.TryGetResponseAsync<Node>(_fileTransferClient);
    }

    public async Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume(
        [NotNull] string id,
        CloudDriveIdType resumeIdType
    )
    {
        if (id == null)
        {
            throw new ArgumentNullException("id", "[NullGuard] id is null.");
        }

        // The lowercased enum name forms the parameter name, so a member Foo yields "fooId="
        // followed by the id.
        var path = string.Format(
            "{0}/nodes:resume?{1}Id={2}",
            await GetMetadataUrl("account"),
            resumeIdType.ToString().ToLower(),
            id
        );

        return await path.TryGetResponseAsync<GetNodeResumeResponse>(_fileTransferClient);
    }

    #endregion

    #region Files and folders

    public async Task<AmazonHttpResponse> DeleteNode([NotNull] string nodeId, bool recurse = false)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        var path = await GetContentUrl("nodes/" + nodeId);

        path = path.AppendQueryParams(CloudDriveDeleteOptions.AllOptions);

        // The recurse flag is appended after the fixed delete options.
        var queryPath = path.AppendQueryParams(
            new List<Tuple<string, bool>>
            {
                new("recurse", recurse)
            }
        );

        return await queryPath.TryDeleteEmptyAsync(_fileTransferClient);
    }

    public async Task<AmazonHttpResponse<Node>> PatchNode([NotNull] string nodeId, [NotNull] INodeChange nodeChanges)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        if (nodeChanges == null)
        {
            throw new ArgumentNullException("nodeChanges", "[NullGuard] nodeChanges is null.");
        }

        var path = await GetContentUrl("nodes/" + nodeId);

        // The change set is sent as a JSON string in the PATCH body against the node's content
        // URL.
        var patch = JsonConvert.SerializeObject(nodeChanges);

        return await path.TryPatchAsync<Node>(patch, _fileTransferClient);
    }

    public async Task<AmazonHttpResponse<Node>> MoveNode(
        [NotNull] string nodeId,
        [NotNull] string fromParentId,
        [NotNull] string toParentId,
        CloudDriveConflictResolution conflictResolutionType
    )
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        if (fromParentId == null)
        {
            throw new ArgumentNullException("fromParentId", "[NullGuard] fromParentId is null.");
        }

        if (toParentId == null)
        {
            throw new ArgumentNullException("toParentId", "[NullGuard] toParentId is null.");
        }

        var url = await GetMetadataUrl("account");

        url += "/nodes/move?childId=" + nodeId + "&toParentId=" + toParentId;

        // Unknown omits the parameter so the server default applies; other values are sent as the
        // enum name, not lowercased.
        if (conflictResolutionType != CloudDriveConflictResolution.Unknown)
        {
            url += "&conflictResolution=" + conflictResolutionType;
        }

        // The move is carried entirely by the query string; the PATCH body is an empty JSON
        // object.
        var resp = await url.TryPatchAsync<Node>(new { }, _fileTransferClient);

        return resp;
    }

    public async Task<AmazonHttpResponse<Node>> TrashNode([NotNull] string nodeId, bool recurse = true)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        var url = await GetMetadataUrl("account");

        // Lowercased so the query reads "recurse=true" or "recurse=false". Trash recurses by
        // default, while DeleteNode does not.
        url += "/trash/" + nodeId + "/?recurse=" + recurse.ToString().ToLower();

        var resp = await url.TryPutAsync<Node>(_fileTransferClient);

        return resp;
    }

    public async Task<AmazonHttpResponse<Node>> RestoreTrashedNode([NotNull] string nodeId)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        var url = await GetMetadataUrl("account");

        url += "/restore/" + nodeId;

        var resp = await url.TryPostAsync<Node>(_fileTransferClient);

        return resp;
    }

    #endregion

    #region EndpointsProvider

    public bool EndpointsExpired => _endpointsProvider.EndpointsExpired;

    public IObservable<GetEndpointsResponse> EndpointsChanging
    {
        get { return _endpointsProvider.EndpointsChanging; }
    }

    public Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints()
    {
        // Turns a null task from the provider into an immediate exception, so callers never await
        // null.
        return _endpointsProvider.GetEndpoints() ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetEndpointsResponse>> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::GetEndpoints()' is null.");
    }

    public Task<String> GetContentUrl(string path)
    {
        if (path == null)
        {
            throw new System.ArgumentNullException("path", "[NullGuard] path is null.");
        }

        // The same null guard applies to every endpoint URL lookup below.
        return _endpointsProvider.GetContentUrl(path) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::GetContentUrl(System.String)' is null.");
    }

    public Task<String> GetDownloadUrl(string path)
    {
        if (path == null)
        {
            throw new System.ArgumentNullException("path", "[NullGuard] path is null.");
        }

        return _endpointsProvider.GetDownloadUrl(path) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::GetDownloadUrl(System.String)' is null.");
    }

    public Task<String> GetUploadUrl(string path)
    {
        if (path == null)
        {
            throw new System.ArgumentNullException("path", "[NullGuard] path is null.");
        }

        return _endpointsProvider.GetUploadUrl(path) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::GetUploadUrl(System.String)' is null.");
    }

    public Task<String> GetMetadataUrl(string path)
    {
        if (path == null)
        {
            throw new System.ArgumentNullException("path", "[NullGuard] path is null.");
        }

        return _endpointsProvider.GetMetadataUrl(path) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::GetMetadataUrl(System.String)' is null.");
    }

    public virtual Task<String> GetThumbnailUrl(string nodeId)
    {
        if (nodeId == null)
        {
            throw new System.ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        return _endpointsProvider.GetThumbnailUrl(nodeId) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::GetThumbnailUrl(System.String)' is null.");
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        // Only managed disposal is done, and base disposal runs only on this path, after both
        // clients are released.
        if (!disposing)
        {
            return;
        }

        _redirectedDownloadClient?.Dispose();
        _fileTransferClient?.Dispose();

        base.Dispose(true);
    }

    #endregion

    #region Metadata

    public async Task<AmazonHttpResponse<Node>> SetFileMetadata([NotNull] string nodeId, [NotNull] CloudDriveFileMetadata metadata)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }
        if (metadata == null)
        {
            throw new ArgumentNullException("metadata", "[NullGuard] metadata is null.");
        }

        var path = await GetContentUrl("nodes/" + nodeId);

        // Same PATCH shape as PatchNode, with the file metadata as the body.
        var patch = JsonConvert.SerializeObject(metadata);

        return await path.TryPatchAsync<Node>(patch, _fileTransferClient);
    }

    #endregion

    #region Files

    public async Task<AmazonHttpResponse<ObservableStream>> DownloadFile(
        [NotNull] string nodeId,
        long? byteFrom = 0,
        long? byteTo = null,
        CancellationToken cancellationToken = default
    )
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        var path = await GetDownloadUrl(GetDownloadPath(nodeId, CustomerSettings?.MarketPlaceId));
        // Taken before the request is sent, so the instrumented duration covers redirects and
        // response headers.
        var startTimestamp = DateTimeOffset.Now;
        var requestProperties = new AmazonHttpRequestProperties
        {
            MethodName = HealthMetrics.Request.Download
        };

        var response = await Instrument(
            _redirectedDownloadClient.GetContentWithHttpResponseAsync(
                path,
                byteFrom,
                byteTo,
                true,
                false,
                cancellationToken,
                requestProperties
            ),
            startTimestamp
        );

        // A missing status, a non-2xx status or null content returns the response fields with no
        // stream; the status is 0 when there was no response at all.
        if (response?.StatusCode == null
            || response.StatusCode < 200
            || response.StatusCode > 299
            || response.Content == null)
        {
            return new AmazonHttpResponse<ObservableStream>
            {
                RequestUrl = response?.RequestUrl,
                RequestMethod = response?.RequestMethod,
                StatusCode = response?.StatusCode ?? 0,
                ETag = response?.ETag,
                AmazonRequestId = response?.AmazonRequestId,
                Error = response?.Error,
                ErrorType = response?.ErrorType,
                ErrorDetails = response?.ErrorDetails
            };
        }

        // A local source is handed to the stream as its timeout canceller, so a stall or
        // slow-transfer cancel stops only this stream and never trips the caller's token. The
        // caller's token still reaches the stream by cancelling this local source.
        var cancellationTokenSource = new CancellationTokenSource();
        var providedCancellationTokenDisposable = cancellationToken.Register(() => cancellationTokenSource.Cancel());

        var content = new ObservableStream(
            await response.Content.ReadAsStreamAsync(),
            timeoutCancellation: cancellationTokenSource,
            username: CustomerSettings?.Name,
            timeout: DownloadTimeout);

        // The registration and the local source must live as long as the returned stream, not this
        // method, so their disposal is tied to the stream. The registration is disposed first so
        // the callback cannot run against an already disposed source.
        content.ScopedDisposable(
            Disposable.Create(
                () =>
                {
                    providedCancellationTokenDisposable.Dispose();
                    cancellationTokenSource.Dispose();
                }));

        var result = new AmazonHttpResponse<ObservableStream>
        {
            RequestMethod = response.RequestMethod,
            RequestUrl = response.RequestUrl,
            StatusCode = response.StatusCode,
            ETag = response.ETag,
            AmazonRequestId = response.AmazonRequestId,
            Error = response.Error,
            ErrorType = response.ErrorType,
            ErrorDetails = response.ErrorDetails,
            Response = content
        };

        return result;
    }

    /// <summary>
    /// Creates a file.
    /// </summary>
    [UsedImplicitly]
    public async Task<AmazonHttpResponse<TResult>> CreateFile<TResult>(
        [NotNull] CloudDriveFileMetadata metadata,
        [NotNull] Stream rawStream,
        string localId = null,
        SuppressFileUpload? suppress = SuppressFileUpload.Deduplication,
        CancellationToken cancellationToken = default
    ) where TResult : Node, IUploadConflictNode, new()
    {
        if (metadata == null)
        {
            throw new ArgumentNullException("metadata", "[NullGuard] metadata is null.");
        }

        if (rawStream == null)
        {
            throw new ArgumentNullException("rawStream", "[NullGuard] rawStream is null.");
        }

        var path = await GetUploadUrl(localId, suppress);

        var observableStream = RewindableObservableStream(rawStream);

        // The hash goes both into the metadata part and into the content part header, so the two
        // always agree.
        var md5 = observableStream.GetMd5();
        var request = new HttpRequestMessage(HttpMethod.Post, path);

        metadata.contentProperties = new
        {
            contentMD5 = md5
        };

        request.Content = new MultipartFormDataContent
        {
            {new StringContent(JsonConvert.SerializeObject(metadata)), "metadata"},
            {CreateFileUploadStreamContent(rawStream, md5, cancellationToken), "content", metadata.name ?? Guid.NewGuid().ToString()}
        };

        var requestProperties = ConvertStreamToProperties(rawStream, HealthMetrics.Request.Upload);

        return await Instrument(
            stopwatch => UploadFileWithTimeoutAsync<TResult>(
                rawStream,
                md5,
                request,
                cancellationToken
            ),
            startTimestamp: DateTimeOffset.Now,
            requestProperties: requestProperties);
    }

    [UsedImplicitly]
    public async Task<AmazonHttpResponse<TResult>> UploadFile<TResult>(
        UploadRequest metadata,
        [NotNull] Stream rawStream,
        [NotNull] string md5,
        CancellationToken cancellationToken = default
    ) where TResult : Node, IUploadConflictNode, new()
    {
        if (rawStream == null)
        {
            throw new ArgumentNullException("rawStream", "[NullGuard] rawStream is null.");
        }

        if (md5 == null)
        {
            throw new ArgumentNullException("md5", "[NullGuard] md5 is null.");
        }

        // Neither suppress nor localId is sent, so this posts to the bare nodes URL.
        var path = await GetUploadUrl(null, null);

        var request = new HttpRequestMessage(HttpMethod.Post, path);

        request.Content = new MultipartFormDataContent
        {
            {new StringContent(JsonConvert.SerializeObject(metadata)), "metadata"},
            {CreateFileUploadStreamContent(rawStream, md5, cancellationToken), "content", md5}
        };

        return await Instrument(
            stopwatch => UploadFileWithTimeoutAsync<TResult>(
                rawStream,
                md5,
                request,
                cancellationToken
            ),
            startTimestamp: DateTimeOffset.Now,
            requestProperties: ConvertStreamToProperties(rawStream, HealthMetrics.Request.Upload));
    }

    [UsedImplicitly]
    public async Task<AmazonHttpResponse<TResult>> ResumeFile<TResult>(
        [NotNull] GetNodeResumeResponse resumeInfo,
        [NotNull] Stream rawStream,
        [NotNull] string md5,
        CancellationToken cancellationToken = default
    ) where TResult : Node, IUploadConflictNode, new()
    {
        if (resumeInfo == null)
        {
            throw new ArgumentNullException("resumeInfo", "[NullGuard] resumeInfo is null.");
        }

        if (rawStream == null)
        {
            throw new ArgumentNullException("rawStream", "[NullGuard] rawStream is null.");
        }

        if (md5 == null)
        {
            throw new ArgumentNullException("md5", "[NullGuard] md5 is null.");
        }

        // The resume information is sent as the metadata part in place of file metadata.
        var path = await GetUploadUrl(null, null);

        var request = new HttpRequestMessage(HttpMethod.Post, path);

        request.Content = new MultipartFormDataContent
        {
            {new StringContent(JsonConvert.SerializeObject(resumeInfo)), "metadata"},
            {CreateFileUploadStreamContent(rawStream, md5, cancellationToken), "content", md5}
        };

        return await Instrument(
            stopwatch => UploadFileWithTimeoutAsync<TResult>(
                rawStream,
                md5,
                request,
                cancellationToken
            ),
            startTimestamp: DateTimeOffset.Now,
            requestProperties: ConvertStreamToProperties(rawStream, HealthMetrics.Request.Upload));
    }

    /// <summary>
    /// Overwrite a file.
    /// </summary>
    [UsedImplicitly]
    public async Task<AmazonHttpResponse<TResult>> OverwriteFile<TResult>(
        [NotNull] CloudDriveFileMetadata metadata,
        [NotNull] string nodeId,
        [NotNull] Stream rawStream,
        [NotNull] string md5,
        bool enforceContentVersion = false,
        int previousContentVersion = 0,
        CancellationToken cancellationToken = default
    ) where TResult : Node, IUploadConflictNode, new()
    {
        if (metadata == null)
        {
            throw new ArgumentNullException("metadata", "[NullGuard] metadata is null.");
        }

        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        if (rawStream == null)
        {
            throw new ArgumentNullException("rawStream", "[NullGuard] rawStream is null.");
        }

        if (md5 == null)
        {
            throw new ArgumentNullException("md5", "[NullGuard] md5 is null.");
        }

        var path = await GetUploadUrl(nodeId, null);

        // The version parameters are added only when enforcement is requested; otherwise
        // previousContentVersion is not sent at all.
        if (enforceContentVersion)
        {
            path += string.Format("?enforceContentVersion={0}&previousContentVersion={1}", enforceContentVersion, previousContentVersion);
        }

        var request = new HttpRequestMessage(HttpMethod.Put, path);


        // Overwrite sends the raw content alone with PUT; unlike create, upload and resume there
        // is no multipart metadata part.
        request.Content = CreateFileUploadStreamContent(rawStream, md5, cancellationToken);

        var resp = await Instrument(
            stopwatch => UploadFileWithTimeoutAsync<TResult>(rawStream, md5, request, cancellationToken),
            startTimestamp: DateTimeOffset.Now,
            requestProperties: ConvertStreamToProperties(rawStream, HealthMetrics.Request.Upload));

        return resp;
    }

    #endregion

    #region Convenience methods

    /// <summary>
    /// A FileStream gives its own path; an ObservableStream over a FileStream gives the wrapper's
    /// name; any other stream leaves FileName unset.
    /// </summary>
    private AmazonHttpRequestProperties ConvertStreamToProperties(System.IO.Stream rawStream, HealthMetrics.Request methodName = HealthMetrics.Request.Unknown)
    {
        var requestProperties = new AmazonHttpRequestProperties();
        requestProperties.MethodName = methodName;

        if (rawStream is FileStream fileStream)
        {
            requestProperties.FileName = fileStream.Name;
        }

        if (rawStream is not ObservableStream observableStream)
        {
            return requestProperties;
        }

        if (observableStream.InnerStream is FileStream)
        {
            requestProperties.FileName = observableStream.Name;
        }

        return requestProperties;
    }

    /// <summary>
    /// Uploads a file that starts and stops monitoring activity when the request
    /// is in progress or awaiting a response.  Typically, the http client will sit
    /// idle after an upload is completed waiting for a server response.  This leads
    /// to false-positive upload timeouts unless you disable monitoring activity
    /// after the request is complete.
    /// </summary>
    public Task<AmazonHttpResponse<TResult>> UploadFileWithTimeoutAsync<TResult>(
        [NotNull] Stream rawStream,
        [NotNull] string md5,
        [NotNull] HttpRequestMessage request,
        CancellationToken cancellationToken,
        Func<HttpContent, HttpContent> contentPacker = null
    ) where TResult : class, new()
    {
        if (rawStream == null)
        {
            throw new ArgumentNullException("rawStream", "[NullGuard] rawStream is null.");
        }
        if (md5 == null)
        {
            throw new ArgumentNullException("md5", "[NullGuard] md5 is null.");
        }
        if (request == null)
        {
            throw new ArgumentNullException("request", "[NullGuard] request is null.");
        }

        if (!rawStream.CanRead)
        {
            throw new StreamNotReadableException(
                "The stream doesn't support reading, which means we cannot upload.");
        }

        contentPacker ??= content => content;

        var tcs = new TaskCompletionSource<AmazonHttpResponse<TResult>>();
        // The send runs on the thread pool and every outcome, result or exception, is routed into
        // the completion source, so this method itself throws only from the argument checks above.
        Task.Run(async () =>
        {
            try
            {
                // The packer is applied on the background thread just before sending; with no
                // packer the content goes out unchanged.
                request.Content = contentPacker(request.Content);

                var response = await UploadFileWithTimeoutAsync<TResult>(_fileTransferClient, request).ConfigureAwait(false);

                // TrySet rather than Set, so a source that is already completed does not throw
                // here.
                tcs.TrySetResult(response);
            }
            catch (Exception e)
            {
                tcs.TrySetException(e);
            }
        });

        return tcs.Task ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult>> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::UploadFileWithTimeoutAsync(System.IO.Stream,System.String,System.Net.Http.HttpRequestMessage,System.Threading.CancellationToken,System.Func`2<System.Net.Http.HttpContent,System.Net.Http.HttpContent>)' is null.");
    }

    /// <summary>
    /// Sets generic properties on a node based on the Response headers of the http response.
    /// </summary>
    /// <param name="cloudNode"></param>
    /// <param name="response"></param>
    private void SetGenericProperties(ref AmazonHttpResponse cloudNode, AmazonHttpResponse response)
    {
        cloudNode.RequestUrl = response.RequestUrl;
        cloudNode.RequestMethod = response.RequestMethod;
        cloudNode.StatusCode = response.StatusCode;
        cloudNode.ETag = response.ETag;
        cloudNode.AmazonRequestId = response.AmazonRequestId;
        cloudNode.Error = response.Error;
        cloudNode.ErrorType = response.ErrorType;
        cloudNode.ErrorDetails = response.ErrorDetails;
    }

    private async Task<AmazonHttpResponse<TResult>> UploadFileWithTimeoutAsync<TResult>(IHttpClient client, HttpRequestMessage request) where TResult : class, new()
    {
        // The response message is disposed on leaving this block, so the body must be fully read
        // into the result before returning.
        using (var response = await client.SendAsync(request).ConfigureAwait(false))
        {
            var result = await response.TryReadAsAmazonResponseAsync<TResult>().ConfigureAwait(false);

            return result;
        }
        
    }

    /// <summary>
    /// The md5 serves three roles: the form file name, the Content-MD5 header and, for new files,
    /// the metadata.
    /// </summary>
    private AmazonStreamContent CreateFileUploadStreamContent(Stream stream, string md5, CancellationToken cancellationToken)
    {
        var content =
            new AmazonStreamContent(stream, _appSettings.CloudDriveServiceUploadNetworkBuffer, cancellationToken);

        content.Headers.ContentDisposition =
            new ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = md5 ?? Guid.NewGuid().ToString("n")
            };

        content.Headers.TrySetContentLength(stream);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

        // A blank or whitespace md5 leaves the Content-MD5 header off entirely rather than sending
        // an empty value.
        if (!string.IsNullOrWhiteSpace(md5))
        {
            content.Headers.ContentMD5 = md5.ToByteArray();
        }

        return content;
    }

    /// <summary>
    /// Builds the query by hand. Deduplication plus localId "abc" gives
    /// ".../nodes?suppress=deduplication&amp;localId=abc"; with suppress null it gives
    /// ".../nodes?localId=abc"; with neither, the bare nodes URL. A whitespace-only localId counts
    /// as absent.
    /// </summary>
    private async Task<string> GetUploadUrl(string localId, SuppressFileUpload? suppress)
    {
        var uploadUrl = await GetContentUrl("nodes").ConfigureAwait(false);

        if (suppress.HasValue || !string.IsNullOrWhiteSpace(localId))
        {
            uploadUrl += "?";
        }

        if (suppress.HasValue)
        {
            uploadUrl += "suppress=" + suppress.Value.ToString().ToLower();
        }

        // The separator is needed only when both parameters are present, because '?' was already
        // added for the first one.
        if (suppress.HasValue && !string.IsNullOrWhiteSpace(localId))
        {
            uploadUrl += "&";
        }

        if (!string.IsNullOrWhiteSpace(localId))
        {
            uploadUrl += "localId=" + localId;
        }
        
        return uploadUrl;

    }

    /// <summary>
    /// Unknown reasons throw instead of being ignored, so a new timeout kind must get its own case
    /// here.
    /// </summary>
    private void UploadTimeout<TResult>(
        TaskCompletionSource<AmazonHttpResponse<TResult>> tcs,
        CancellableStream s,
        ObservableStreamTimeoutReason reason
    ) where TResult : class
    {
        switch (reason)
        {
            case ObservableStreamTimeoutReason.ReadTimeout:
                var rte = new ObservableStreamTimeoutException($"{s} timed out because {reason} of longer than {_appSettings.CloudDriveServiceUploadTimeoutInSeconds} seconds", reason);
                App.AddHealthMetric(HealthMetrics.Timeout.UploadReadTimeout, 1, null, LogEventLevel.Information);
                // We need to cancel the entire stream, not just the canceller passed
                // to ObservableStreamTimeOut because the stream may have already committed and
                // be "busy" should we try once more.  "Busy protection" in ObservableStreamTimeout
                // won't prevent it.  By cancelling the entire stream we can prevent this scenario
                // and corrupting the upload.
                s.Cancel(rte);
                // Faulted only after the stream is cancelled, so anything awaiting the upload sees
                // the failure once the stream has already stopped.
                tcs.TrySetException(rte);

                break;
            case ObservableStreamTimeoutReason.SlowConnection:
                var sce = new ObservableStreamTimeoutException($"{s} timed out because {reason} of slower than {_appSettings.CloudDriveServiceUploadMinTransferBytesPerSecond} bytes/second", reason);
                App.AddHealthMetric(HealthMetrics.Timeout.UploadSlowConnection, 1, null, LogEventLevel.Information);
                // We need to cancel the entire stream, not just the canceller passed
                // to ObservableStreamTimeOut because the stream may have already committed and
                // be "busy" should we try once more.  "Busy protection" in ObservableStreamTimeout
                // won't prevent it.  By cancelling the entire stream we can prevent this scenario
                // and corrupting the upload.
                s.Cancel(sce);
                tcs.TrySetException(sce);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
        }
    }

    /// <summary>
    /// Unlike uploads there is no completion source here; a download timeout surfaces only through
    /// the cancelled stream. Unknown reasons throw.
    /// </summary>
    private void DownloadTimeout(
        CancellableStream s,
        ObservableStreamTimeoutReason reason)
    {
        switch (reason)
        {
            case ObservableStreamTimeoutReason.ReadTimeout:
                App.AddHealthMetric(HealthMetrics.Timeout.DownloadReadTimeout, 1, null, LogEventLevel.Information);
                s.Cancel(new ObservableStreamTimeoutException($"{s} timed out because {reason} of longer than {_appSettings.CloudDriveServiceDownloadTimeoutInSeconds} seconds", reason));
                break;
            case ObservableStreamTimeoutReason.SlowConnection:
                App.AddHealthMetric(HealthMetrics.Timeout.DownloadSlowConnection, 1, null, LogEventLevel.Information);
                s.Cancel(new ObservableStreamTimeoutException($"{s} timed out because {reason} of slower than {_appSettings.CloudDriveServiceDownloadMinTransferBytesPerSecond} bytes/second", reason));
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
        }
    }
    
    private static string GetDownloadPath(
        string nodeId,
        string marketPlaceId
    )
    {
        // Exact, case-sensitive match on the marketplace id picks the download service path; any
        // other value, including null when no customer settings are loaded, takes the
        // micro-service path.
        return marketPlaceId == "AAHKV2X7AFYLW"
            ? string.Format(DownloadServicePath, nodeId)
            : string.Format(DownloadMicroServicePath, nodeId);
    }

    #endregion

    #region Files and folders

    public async Task<AmazonHttpResponse<Node>> SetFolderMetadata([NotNull] string nodeId, [NotNull] CloudDriveFolderMetadata metadata)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }
        if (metadata == null)
        {
            throw new ArgumentNullException("metadata", "[NullGuard] metadata is null.");
        }

        var path = await GetContentUrl("nodes/" + nodeId);

        // Same PATCH shape as PatchNode, with the folder metadata as the body.
        var patch = JsonConvert.SerializeObject(metadata);

        return await path.TryPatchAsync<Node>(patch, _fileTransferClient);
    }

    public async Task<AmazonHttpResponse<Node>> CreateFolder([NotNull] CloudDriveFolderMetadata metadata, string localId = null)
    {
        if (metadata == null)
        {
            throw new ArgumentNullException("metadata", "[NullGuard] metadata is null.");
        }

        var path = await GetContentUrl("nodes");

        path = path.AppendQueryParams(CloudDriveCreateNodeOptions.AllOptions);

        var queryPath = path.AppendQueryParams(
            new List<Tuple<string, object>>
            {
                new("localId", localId)
            });

        // ProducesMultiFormData == false, we don't want to use multipart
        // on create folder.
        return await queryPath.TryPostAsync<Node>(JsonConvert.SerializeObject(metadata), _fileTransferClient, false);
    }

    public async Task<AmazonHttpResponse<ListChildrenResponse>> ListChildren(
        [NotNull] string parentNodeId,
        string filters = null,
        string startToken = null,
        string sort = null,
        int? limit = null,
        string assetMapping = null,
        bool? tempLink = null
    )
    {
        if (parentNodeId == null)
        {
            throw new ArgumentNullException("parentNodeId", "[NullGuard] parentNodeId is null.");
        }

        var path = await GetContentUrl("nodes/" + parentNodeId + "/children");

        // Do not, I repeat, DO NOT change the ordering of these! Amazon's API is case
        // sensitive and they do not allow duplicates. They require filters to come
        // before startToken or it will break, then it complains that because it broke,
        // startToken is a duplicate parameter.
        path = path.AppendQueryParams(CloudDriveNodeOptions.AllOptions);
        path = path.AppendQueryParam("filters", filters);
        path = path.AppendQueryParam("startToken", startToken);
        path = path.AppendQueryParam("sort", sort);
        path = path.AppendQueryParam("limit", limit);
        path = path.AppendQueryParam("assetMapping", assetMapping);
        path = path.AppendQueryParam("tempLink", tempLink);

        return await path.TryGetResponseAsync<ListChildrenResponse>(_fileTransferClient);
    }

    public async Task<AmazonHttpResponse<ListNodesResponse>> ListNodes(
        string filters = null,
        string startToken = null,
        string sort = null,
        int? limit = null,
        string assetMapping = null,
        bool? tempLink = null
    )
    {
        var path = await GetContentUrl("nodes");

        // Do not, I repeat, DO NOT change the ordering of these! Amazon's API is case
        // sensitive and they do not allow duplicates. They require filters to come
        // before startToken or it will break, then it complains that because it broke,
        // startToken is a duplicate parameter.
        path = path.AppendQueryParams(CloudDriveNodeOptions.AllOptions);
        path = path.AppendQueryParam("filters", filters);
        path = path.AppendQueryParam("startToken", startToken);
        path = path.AppendQueryParam("sort", sort);
        path = path.AppendQueryParam("limit", limit);
        path = path.AppendQueryParam("assetMapping", assetMapping);
        path = path.AppendQueryParam("tempLink", tempLink);

        return await path.TryGetResponseAsync<ListNodesResponse>(_fileTransferClient);
    }

    #endregion
}
