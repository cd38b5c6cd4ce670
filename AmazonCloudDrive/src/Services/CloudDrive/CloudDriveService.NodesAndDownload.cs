/*
 * Fetches and deletes cloud nodes over HTTP, resolves service URLs through an endpoints provider,
 * downloads file contents, and supplies helpers for uploads and for transfer timeouts. Most public
 * calls follow one path: resolve a URL from a relative path through the endpoints provider, build
 * a request, send it on the shared file transfer client, then parse the reply into an
 * AmazonHttpResponse. The endpoints provider, the two HTTP clients and the app settings are shared
 * by every method here. Dispose releases both clients, so no transfer method should be called
 * after disposal.
 */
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
using Autofac;
using Services;
using Splat;

public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsService
{
    #region Properties

    /// <summary>
    /// Loads the settings on first read and keeps them. A null result from TryInvoke is not stored,
    /// so the next read tries again.
    /// </summary>
    private ICustomerSettings CustomerSettings
    {
        get
        {
            if (_customerSettings == null)
            {
                _customerSettings = _customerSettingsMutable.TryInvoke();
            }
            return _customerSettings;
        }
    }

    /// <summary>
    /// Looks up the service in the Splat locator on first use and caches it. If the lookup returns
    /// null, the field stays null and the next access looks it up again.
    /// </summary>
    private ICloudDriveService InternalCloudDriveService
        => _internalCloudDriveService ??= Locator.Current.GetService<ICloudDriveService>();

    #endregion
    #region Metadata

    /// <summary>
    /// Resolves the content URL for "nodes/{nodeId}" (for example "nodes/abc" for id "abc"), sends
    /// a GET tagged with the GetNode metric name, and parses the body as a Node. Transport errors
    /// from SendAsync propagate to the caller.
    /// </summary>
    public async Task<AmazonHttpResponse<Node>> GetNode([NotNull] string nodeId)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        var path = await GetContentUrl("nodes/" + nodeId);

        var request = CreateRequest(HttpMethod.Get, path, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.GetNode });
        var response = await _fileTransferClient.SendAsync(request).ConfigureAwait(false);
        return await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
    }

    #endregion

    #region Files and folders

    /// <summary>
    /// Sends a DELETE to the node's content URL. bool.ToString yields "True" or "False", which is
    /// why the query value is lowercased, so recurse = true produces "?recurse=true". The reply
    /// carries only status and error fields, with no typed body.
    /// </summary>
    public async Task<AmazonHttpResponse> DeleteNode([NotNull] string nodeId, bool recurse = false)
    {
        if (nodeId == null)
        {
            throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
        }

        var path = await GetContentUrl("nodes/" + nodeId);

        // The recurse flag is sent as "true" or "false".
        var request = CreateRequest(HttpMethod.Delete, path + "?recurse=" + recurse.ToString().ToLowerInvariant());
        var response = await _fileTransferClient.SendAsync(request).ConfigureAwait(false);
        return await response.TryReadAsAmazonResponseAsync().ConfigureAwait(false);
    }

    #endregion

    #region EndpointsProvider

    /// <summary>
    /// Passes through the provider's flag; this class keeps no expiry state of its own.
    /// </summary>
    public bool EndpointsExpired => _endpointsProvider.EndpointsExpired;

    /// <summary>
    /// Exposes the provider's observable directly, so subscribers see the provider's own
    /// notifications.
    /// </summary>
    public IObservable<GetEndpointsResponse> EndpointsChanging
    {
        get { return _endpointsProvider.EndpointsChanging; }
    }

    /// <summary>
    /// Forwards to the provider and throws InvalidOperationException if the provider hands back a
    /// null task instead of a task.
    /// </summary>
    public Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints()
    {
        return _endpointsProvider.GetEndpoints() ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetEndpointsResponse>> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::GetEndpoints()' is null.");
    }

    /// <summary>
    /// Each URL method below follows the same pattern: reject a null argument, forward it to the
    /// endpoints provider, and turn a null task from the provider into InvalidOperationException.
    /// </summary>
    public Task<String> GetContentUrl(string path)
    {
        if (path == null)
        {
            throw new System.ArgumentNullException("path", "[NullGuard] path is null.");
        }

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

    /// <summary>
    /// Unlike the other URL methods, this one takes a node id rather than a path, and it is
    /// virtual, so subclasses can supply another thumbnail URL.
    /// </summary>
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

    /// <summary>
    /// On the finalizer path (disposing false) it returns at once, so neither client is touched and
    /// base.Dispose is reached only when disposing. The null-conditional calls tolerate a client
    /// that was never set.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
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

    #endregion

    #region Files

    /// <summary>
    /// Builds the download path from the node id and the current marketplace id, resolves it to a
    /// full URL, then downloads with a no-op progress reporter. The byte range defaults to byteFrom
    /// 0 and byteTo null.
    /// </summary>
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

        // This URL lookup sits outside the try block, so a failure here propagates instead of
        // being turned into a response.
        var path = await GetDownloadUrl(GetDownloadPath(nodeId, _domainProvider.GetMarketplaceId()));
        try
        {
            // Only AmazonHttpResponseException is converted into a stream-less response; any other
            // exception from the download reaches the caller unchanged.
            return await DownloadFileWithProperties(path, NullProgress<TransferProgress>.Instance,
                typeof(CloudDriveService), byteFrom, byteTo, cancellationToken).ConfigureAwait(false);
        }
        catch (AmazonHttpResponseException ex)
        {
            // A failed download returns the response fields with no stream.
            return new AmazonHttpResponse<ObservableStream>
            {
                RequestUrl = ex.RequestUrl,
                RequestMethod = ex.RequestMethod,
                StatusCode = ex.StatusCode,
                ETag = ex.ETag,
                AmazonRequestId = ex.AmazonRequestId,
                Error = ex.Error,
                ErrorType = ex.ErrorType,
                ErrorDetails = ex.ErrorDetails
            };
        }
    }

    #endregion

    #region Convenience methods

    /// <summary>
    /// Fills FileName only for file-backed streams. A FileStream gives its own Name, and an
    /// ObservableStream gives its Name only when its inner stream is a FileStream. Any other stream
    /// leaves FileName unset, while MethodName is always copied.
    /// </summary>
    private AmazonHttpRequestProperties ConvertStreamToProperties(System.IO.Stream rawStream, HealthMetrics.Request methodName = HealthMetrics.Request.Unknown)
    {
        var requestProperties = new AmazonHttpRequestProperties();
        requestProperties.MethodName = methodName;

        if (rawStream is FileStream fileStream)
        {
            requestProperties.FileName = fileStream.Name;
        }

        // Every stream other than an ObservableStream returns here, keeping whatever the
        // FileStream check set.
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
        // These checks run on the caller's thread, before any work is queued, so they throw
        // directly rather than through the returned task.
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

        // An unreadable stream is rejected up front, before a request is started that could not
        // send a body.
        if (!rawStream.CanRead)
        {
            throw new StreamNotReadableException(
                "The stream doesn't support reading, which means we cannot upload.");
        }

        // With no packer supplied, the file content is used exactly as built.
        contentPacker ??= content => content;

        // The caller receives only this source's task. The task returned by Task.Run is not kept,
        // so the result depends entirely on the call it queues completing the source.
        var tcs = new TaskCompletionSource<AmazonHttpResponse<TResult>>();
        // The send runs on the thread pool and every outcome, result or exception, is routed into
        // the completion source, so this method itself throws only from the argument checks above.
        // The send runs on the thread pool through the throttled, time-limited upload, which
        // routes every outcome into the completion source; the packer wraps the file content
        // built there.
        Task.Run(() => UploadFileWithTimeoutAsync(tcs, rawStream, md5, request, cancellationToken, contentPacker));

        // TaskCompletionSource.Task is never null, so this expression always returns the source's
        // task.
        return tcs.Task ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult>> Amazon.CloudDrive.Services.CloudDrive.CloudDriveService::UploadFileWithTimeoutAsync(System.IO.Stream,System.String,System.Net.Http.HttpRequestMessage,System.Threading.CancellationToken,System.Func`2<System.Net.Http.HttpContent,System.Net.Http.HttpContent>)' is null.");
    }

    /// <summary>
    /// Sets generic properties on a node based on the Response headers of the http response.
    /// </summary>
    /// <param name="cloudNode"></param>
    /// <param name="response"></param>
    private void SetGenericProperties(ref AmazonHttpResponse cloudNode, AmazonHttpResponse response)
    {
        // Copies the eight request and error fields from the response onto the node. Typed
        // payloads are not touched, so any Result on cloudNode stays as it was.
        cloudNode.RequestUrl = response.RequestUrl;
        cloudNode.RequestMethod = response.RequestMethod;
        cloudNode.StatusCode = response.StatusCode;
        cloudNode.ETag = response.ETag;
        cloudNode.AmazonRequestId = response.AmazonRequestId;
        cloudNode.Error = response.Error;
        cloudNode.ErrorType = response.ErrorType;
        cloudNode.ErrorDetails = response.ErrorDetails;
    }

    /// <summary>
    /// Sends the request on the given client and parses the typed result before the using block
    /// disposes the response message. The body is therefore fully read while the response is still
    /// open.
    /// </summary>
    private async Task<AmazonHttpResponse<TResult>> UploadFileWithTimeoutAsync<TResult>(IHttpClient client, HttpRequestMessage request) where TResult : class, new()
    {
        using (var response = await client.SendAsync(request).ConfigureAwait(false))
        {
            var result = await response.TryReadAsAmazonResponseAsync<TResult>().ConfigureAwait(false);

            return result;
        }
        
    }

    /// <summary>
    /// Wraps the stream as a form-data part named "file" and sets its network buffer size from
    /// settings. The file name is the md5 string, or a 32-hex-digit GUID (the "n" format, without
    /// hyphens) when md5 is null.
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

        // The length is taken from the stream, so the request can carry a Content-Length header
        // when the stream reports one.
        content.Headers.TrySetContentLength(stream);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

        // A blank or whitespace md5 leaves the Content-MD5 header unset, while still being used as
        // the file name above when it is not null.
        if (!string.IsNullOrWhiteSpace(md5))
        {
            content.Headers.ContentMD5 = md5.ToByteArray();
        }

        return content;
    }

    /// <summary>
    /// Appends an optional query to the "nodes" content URL. With both values set, the result is
    /// "{url}?suppress={name lowercased}&amp;localId={localId}". With only one, the "&amp;" is left
    /// out. With neither (a null suppress and a blank localId), the bare URL comes back with no
    /// "?".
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
    /// Handles both timeout kinds the same way. It builds an exception that quotes the configured
    /// limit, records a health metric, cancels the whole stream and fails the upload's completion
    /// source. Any other reason throws ArgumentOutOfRangeException.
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
                // TrySetException does nothing if the source has already completed, so a timeout
                // that fires after a result has been set does not replace that result.
                tcs.TrySetException(rte);

                break;
            case ObservableStreamTimeoutReason.SlowConnection:
                // The message quotes the configured minimum transfer rate in bytes per second
                // rather than a time limit.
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
    /// Mirrors the upload handler but has no completion source. The cancelled stream carries the
    /// timeout exception, so the reader sees the failure on its next read.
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
    
    /// <summary>
    /// An exact, case-sensitive match on this one marketplace id selects the download service path
    /// format. Every other id, null included, selects the download micro-service path format. The
    /// node id is formatted into whichever format is chosen.
    /// </summary>
    private static string GetDownloadPath(
        string nodeId,
        string marketPlaceId
    )
    {
        return marketPlaceId == "AAHKV2X7AFYLW"
            ? string.Format(DownloadServicePath, nodeId)
            : string.Format(DownloadMicroServicePath, nodeId);
    }

    #endregion

    #region Files and folders

    #endregion
}
