/*
 * Performs the HTTP calls of a multipart upload: starting an upload, sending one part, completing
 * it, reading its progress and aborting it. Each public method checks the cancellation token and
 * builds an HttpRequestMessage through a private converter. The converter fills an endpoint path
 * template, resolves the base URL from the cached endpoints and copies the request's headers. The
 * public method then sends the message through the inherited Client and reads the body as an
 * AmazonHttpResponse inside the response's using block. UploadPart also layers the part's stream
 * for MD5 hashing, cancellation, a sliding read timeout and bandwidth throttling before it becomes
 * the request body. The throttle limits come from customer settings, which are resolved lazily
 * once, and from app settings, through two cached getters built in the constructor.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using Newtonsoft.Json;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Every request is built by CreateRequest and sent through Client, both from BaseService, with
    /// an AmazonHttpRequestProperties MethodName that names the health metric for that call.
    /// </summary>
    public class MultipartUploadService : BaseService, IMultipartUploadService
    {
        private readonly IEndpointsProvider _endpointsProvider;
        private readonly IPartCoordinator _partCoordinator;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Kept unresolved until CustomerSettings is first read, so construction does not need the
        /// customer settings to be available yet.
        /// </summary>
        private readonly Mutable<ICustomerSettings> _customerSettingsMutable;
        /// <summary>
        /// Returns the upload bandwidth limit in bytes per second, read by ThrottledStream on each
        /// part upload.
        /// </summary>
        private readonly Func<long> _getMaxUploadBytesPerSecond;
        private readonly Func<int> _getMaxSleepTimeInMilliseconds;
        /// <summary>
        /// Stays null until CustomerSettings resolves a non-null value.
        /// </summary>
        private ICustomerSettings _customerSettings;

        /// <summary>
        /// If TryInvoke yields null, nothing is stored, so the next access tries to resolve again
        /// instead of keeping the null.
        /// </summary>
        private ICustomerSettings CustomerSettings =>
            _customerSettings ?? (_customerSettings = AutofacExtensions.TryInvoke(_customerSettingsMutable));

        #region Endpoints

        /// <summary>
        /// A POST to this path creates a new node;
        /// InitiateMultipartUploadRequestToHttpRequestMessage appends "/" and the node id for a PUT
        /// overwrite.
        /// </summary>
        private const string InitiateMultipartUploadEndpoint = "/v2/upload/multipart-upload";

        /// <summary>
        /// {0} is the node id and {1} is the part number, both taken from the UploadPartRequest.
        /// </summary>
        private const string UploadPartEndpoint = "/v2/upload/multipart-upload/{0}/parts/{1}";

        private const string CompleteMultipartUploadEndpoint = "/v2/upload/multipart-upload/{0}/complete";

        /// <summary>
        /// This template is the same as the abort template; the two calls differ only by HTTP
        /// method, GET here and DELETE there.
        /// </summary>
        private const string GetMultipartUploadProgressEndpoint = "/v2/upload/multipart-upload/{0}";

        private const string AbortMultipartUploadEndpoint = "/v2/upload/multipart-upload/{0}";

        #endregion Endpoints

        public MultipartUploadService([NotNull] IHttpClient httpClient, [NotNull] IEndpointsProvider endpointsProvider, 
            [NotNull] IPartCoordinator partCoordinator, [NotNull] IAppSettings appSettings, [NotNull] Mutable<ICustomerSettings> customerSettings) 
            : base(httpClient)
        {

            // Each dependency is checked at construction so that a missing registration fails here
            // and not on the first upload.
            if (httpClient == null)
            {
                throw new ArgumentNullException(nameof(httpClient), "[NullGuard] httpClient is null.");
            }

            if (endpointsProvider == null)
            {
                throw new ArgumentNullException(nameof(endpointsProvider), "[NullGuard] endpointsProvider is null.");
            }

            if (partCoordinator == null)
            {
                throw new ArgumentNullException(nameof(partCoordinator), "[NullGuard] partCoordinator is null.");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
            }

            _endpointsProvider = endpointsProvider;
            _partCoordinator = partCoordinator;
            _appSettings = appSettings;
            _customerSettingsMutable = customerSettings;
            // The larger of the two kilobyte limits wins and is scaled to bytes, for example
            // customer 100 and app 50 gives Math.Max(100, 50) * 1024 = 102400 bytes per second.
            // The 1024L literal keeps the product in long arithmetic, and the lambda is handed to
            // CacheHelper.CacheValue with a ten-second span.
            _getMaxUploadBytesPerSecond =
                CacheHelper.CacheValue(() => Math.Max(CustomerSettings.UploadTransferKiloBytesPerSecond,
                    _appSettings.NetworkThrottlingMaxUploadTransferKiloBytesPerSecond) * 1024L,
                    TimeSpan.FromSeconds(10));
            // Converts seconds to milliseconds, for example 5 seconds gives 5000; the product is
            // int arithmetic.
            _getMaxSleepTimeInMilliseconds = CacheHelper.CacheValue(() => _appSettings.NetworkThrottlingMaxSleepTimeInSeconds * 1000, TimeSpan.FromSeconds(10));
        }

        public virtual async Task<AmazonHttpResponse<InitiateMultipartUploadResponse>> InitiateMultipartUpload(
            InitiateMultipartUploadRequest initiateMultipartUploadRequest,
            CancellationToken cancellationToken)
        {
            // Checked before the endpoint lookup so that a cancelled call does no network work at
            // all.
            cancellationToken.ThrowIfCancellationRequested();

            var requestMessage = await InitiateMultipartUploadRequestToHttpRequestMessage(initiateMultipartUploadRequest).
                ConfigureAwait(false);

            HttpResponseMessage httpResponseMessage;

            // The response is disposed only after its body has been read, so the read must finish
            // inside this block.
            using (httpResponseMessage =
                await Client.SendAsync(requestMessage, cancellationToken)
                    .ConfigureAwait(false))
            {
                return await httpResponseMessage.TryReadAsAmazonResponseAsync<InitiateMultipartUploadResponse>()
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Takes the byte range of one part from the part coordinator and sends it as a PUT body.
        /// As a side effect it writes the part's MD5 back into multipartUploadRecord.
        /// </summary>
        public virtual async Task<AmazonHttpResponse<UploadPartResponse>> UploadPart(
            [NotNull] UploadRecord uploadRecord,
            [NotNull] MultipartUploadRecord multipartUploadRecord, CancellationToken cancellationToken)
        {
            if (uploadRecord == null)
            {
                throw new ArgumentNullException(nameof(uploadRecord), "[NullGuard] uploadRecord is null.");
            }

            if (multipartUploadRecord == null)
            {
                throw new ArgumentNullException(nameof(multipartUploadRecord),
                    "[NullGuard] multipartUploadRecord is null.");
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Both the source stream and the hashing wrapper are disposed when the part upload
            // ends, whether it succeeds or fails.
            using (Stream stream = _partCoordinator.ContentStreamForPart(uploadRecord, multipartUploadRecord))
            using (var hashedStream = new HashStream(stream, true, false))
            {
                // An MD5 already stored on the record is reused, so a repeated attempt for the
                // same part does not hash again. Otherwise the part is hashed, and if ComputeHash
                // returns false the MD5 stays null.
                string md5 = multipartUploadRecord.Md5 ??
                             (hashedStream.ComputeHash(cancellationToken) ? hashedStream.Md5Hash.ToHexString() : null);
                // Stored on the record so later attempts and CreateUploadPartRequest see the same
                // value.
                multipartUploadRecord.Md5 = md5;

                // Wrapping order, innermost first: cancellation, then the sliding read timeout,
                // then throttling, then HTTP content. The disposable returned by
                // SlidingReadTimeout is scoped here, so the timeout ends with the part upload. A
                // stall or sustained slow transfer calls UploadTimeout.
                using (
                    var cancellableStream =
                        new CancellableStream(stream, cancellationToken, false))
                using (
                    cancellableStream.SlidingReadTimeout(TimeSpan.FromSeconds(_appSettings.CloudDriveServiceUploadTimeoutInSeconds),
                                                         _appSettings.CloudDriveServiceUploadMinTransferBytesPerSecond,
                                                         _appSettings.MaxConsecutiveSlowUploadEvents, (s, reason) => UploadTimeout(s, reason)))
                using (var throttledStream = new ThrottledStream(cancellableStream, _getMaxUploadBytesPerSecond, _getMaxSleepTimeInMilliseconds, false))
                using (var streamContent = new AmazonStreamContent(throttledStream, _appSettings.CloudDriveServiceUploadNetworkBuffer, cancellationToken))
                {
                    // The content is already wrapped, so the request carries the throttled,
                    // timeout-guarded stream as its body.
                    UploadPartRequest uploadPartRequest = CreateUploadPartRequest(streamContent, md5, multipartUploadRecord);

                    var requestMessage = await UploadPartRequestToHttpRequestMessage(uploadPartRequest).ConfigureAwait(false);

                    HttpResponseMessage httpResponseMessage;

                    // This log line and the one after the send bracket the time the part's bytes
                    // take to transfer.
                    App.Logger.Information($"Start uploading part {multipartUploadRecord.PartId} for file {uploadRecord.Path}");

                    // SendAsync pulls the body through every stream layer, so throttling and
                    // timeouts act while this await is pending.
                    using (httpResponseMessage =
                await Client.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                    {


                        // Reached only when SendAsync returns; a cancellation or timeout raised
                        // from the stream skips this log line.
                        App.Logger.Information($"Finished uploading part {multipartUploadRecord.PartId} for file {uploadRecord.Path}");

                        return await httpResponseMessage.TryReadAsAmazonResponseAsync<UploadPartResponse>()
                            .ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Finishes the upload named in the request by POSTing to the node's complete endpoint.
        /// </summary>
        public virtual async Task<AmazonHttpResponse<CompleteMultipartUploadResponse>> CompleteMultipartUpload(
            CompleteMultipartUploadRequest completeMultipartUploadRequest, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var requestMessage = await CompleteMultipartUploadRequestToHttpRequestMessage(completeMultipartUploadRequest).
                ConfigureAwait(false);

            HttpResponseMessage httpResponseMessage;

            using (httpResponseMessage =
                await Client.SendAsync(requestMessage, cancellationToken)
                    .ConfigureAwait(false))
            {
                return await httpResponseMessage.TryReadAsAmazonResponseAsync<CompleteMultipartUploadResponse>()
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the server-side state of an upload with a GET, identified by node id and upload
        /// id.
        /// </summary>
        public virtual async Task<AmazonHttpResponse<GetMultipartUploadProgressResponse>> GetMultipartUploadProgress(
            [NotNull] string nodeId, [NotNull] string uploadId,
            CancellationToken cancellationToken)
        {
            // Guarded before the request object is built, because both ids go into the request.
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }

            if (uploadId == null)
            {
                throw new ArgumentNullException(nameof(uploadId), "[NullGuard] uploadId is null.");
            }

            cancellationToken.ThrowIfCancellationRequested();

            var requestMessage = await GetMultipartUploadProgressRequestToHttpRequestMessage(new GetMultipartUploadProgressRequest(nodeId, uploadId)).
            ConfigureAwait(false);

            HttpResponseMessage httpResponseMessage;

            using (httpResponseMessage =
                await Client.SendAsync(requestMessage, cancellationToken)
                    .ConfigureAwait(false))
            {
                return await httpResponseMessage.TryReadAsAmazonResponseAsync<GetMultipartUploadProgressResponse>()
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Cancels an upload on the server with a DELETE to the node's upload path.
        /// </summary>
        public virtual async Task<AmazonHttpResponse<AbortMultipartUploadResponse>> AbortMultipartUpload(
            [NotNull] string nodeId,
            [NotNull] string uploadId, CancellationToken cancellationToken)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }

            if (uploadId == null)
            {
                throw new ArgumentNullException(nameof(uploadId), "[NullGuard] uploadId is null.");
            }

            cancellationToken.ThrowIfCancellationRequested();

            var requestMessage = await AbortMultipartUploadRequestToHttpRequestMessage(new AbortMultipartUploadRequest(nodeId, uploadId)).
            ConfigureAwait(false);

            HttpResponseMessage httpResponseMessage;

            using (httpResponseMessage =
                await Client.SendAsync(requestMessage, cancellationToken)
                    .ConfigureAwait(false))
            {
                return await httpResponseMessage.TryReadAsAmazonResponseAsync<AbortMultipartUploadResponse>()
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The node id fills the path, while the rest of the request is passed as its URL-encoded
        /// query.
        /// </summary>
        private async Task<HttpRequestMessage> AbortMultipartUploadRequestToHttpRequestMessage(
            [NotNull] AbortMultipartUploadRequest abortMultipartUploadRequest)
        {

            string query = abortMultipartUploadRequest.ToUrlEncodedQuery();
            string path = string.Format(AbortMultipartUploadEndpoint,
                abortMultipartUploadRequest.NodeId);
            string url = await GetUploadUrl(path, query).ConfigureAwait(false);
            HttpRequestMessage requestMessage = CreateRequest(HttpMethod.Delete, url,
                new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.AbortMultipartUpload });

            // Null headers are treated as an empty collection. The NameValueCollection indexer
            // joins repeated values for one key with commas into a single header value.
            var headers = abortMultipartUploadRequest.Headers ?? new NameValueCollection();
            foreach (string key in headers.Keys)
            {
                // HttpRequestHeaders.Add throws for content headers such as Content-Type, so only
                // request-level headers belong in this collection.
                requestMessage.Headers.Add(key, headers[key]);
            }

            return requestMessage;
        }

        /// <summary>
        /// Builds a GET with the same path, query and header steps as the abort request.
        /// </summary>
        private async Task<HttpRequestMessage> GetMultipartUploadProgressRequestToHttpRequestMessage(
            [NotNull] GetMultipartUploadProgressRequest getMultipartUploadProgressRequest)
        {

            string query = getMultipartUploadProgressRequest.ToUrlEncodedQuery();
            string path = string.Format(GetMultipartUploadProgressEndpoint,
                getMultipartUploadProgressRequest.NodeId);
            string url = await GetUploadUrl(path, query).ConfigureAwait(false);
            HttpRequestMessage requestMessage =
                CreateRequest(HttpMethod.Get, url, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.GetMultipartUploadProgress });

            var headers = getMultipartUploadProgressRequest.Headers ?? new NameValueCollection();
            foreach (string key in headers.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }

            return requestMessage;
        }

        /// <summary>
        /// Builds a POST to the complete endpoint; the request has no body, so all data travels in
        /// the query string and headers.
        /// </summary>
        private async Task<HttpRequestMessage> CompleteMultipartUploadRequestToHttpRequestMessage(
            [NotNull] CompleteMultipartUploadRequest completeMultipartUploadRequest)
        {

            string query = completeMultipartUploadRequest.ToUrlEncodedQuery();
            string path = string.Format(CompleteMultipartUploadEndpoint,
                completeMultipartUploadRequest.NodeId);
            string url = await GetUploadUrl(path, query).ConfigureAwait(false);

            HttpRequestMessage requestMessage = CreateRequest(HttpMethod.Post, url,
                new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.CompleteMultipartUpload });

            var headers = completeMultipartUploadRequest.Headers ?? new NameValueCollection();
            foreach (string key in headers.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }

            return requestMessage;
        }

        /// <summary>
        /// Builds a PUT whose path carries the node id and part number.
        /// </summary>
        private async Task<HttpRequestMessage> UploadPartRequestToHttpRequestMessage(
            [NotNull] UploadPartRequest uploadPartRequest)
        {

            var query = uploadPartRequest.ToUrlEncodedQuery();
            string path = string.Format(UploadPartEndpoint,
                uploadPartRequest.NodeId, uploadPartRequest.PartNumber);
            string url = await GetUploadUrl(path, query).ConfigureAwait(false);
            HttpRequestMessage requestMessage = CreateRequest(HttpMethod.Put, url,
                new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.UploadPart });
            var headers = uploadPartRequest.Headers ?? new NameValueCollection();
            foreach (string key in headers.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }
            // The message only points at the content; UploadPart's using block still owns the
            // stream and disposes it.
            requestMessage.Content = uploadPartRequest.Content;

            return requestMessage;
        }

        /// <summary>
        /// The request's Method selects the variant: a PUT overwrites the node, for example
        /// "/v2/upload/multipart-upload/" plus the node id, and any other method keeps the bare
        /// path. A separate health metric name is recorded for each case.
        /// </summary>
        private async Task<HttpRequestMessage> InitiateMultipartUploadRequestToHttpRequestMessage(
            InitiateMultipartUploadRequest initiateMultipartUploadRequest)
        {

            string query = initiateMultipartUploadRequest.ToUrlEncodedQuery();
            var overwrite = initiateMultipartUploadRequest.Method == HttpMethod.Put;
            string path = InitiateMultipartUploadEndpoint +
                          (overwrite
                              ? "/" + initiateMultipartUploadRequest.NodeId
                              : string.Empty);
            string url = await GetUploadUrl(path, query).ConfigureAwait(false);

            var healthMetricName = overwrite ?
                HealthMetrics.Request.InitiateMultipartUploadPut :
                HealthMetrics.Request.InitiateMultipartUploadPost;

            HttpRequestMessage requestMessage = CreateRequest(
                initiateMultipartUploadRequest.Method,
                url,
                new AmazonHttpRequestProperties { MethodName = healthMetricName });



            var headers = initiateMultipartUploadRequest.Headers ?? new NameValueCollection();
            foreach (string key in headers.Keys)
            {
                requestMessage.Headers.Add(key, headers[key]);
            }
            return requestMessage;
        }

        /// <summary>
        /// Builds an absolute URL on the cached contentUrl. The given path replaces any path on
        /// that base, and a query is attached only when non-empty.
        /// </summary>
        private async Task<string> GetContentUrl(string path, string query = null)
        {
            AmazonHttpResponse<GetEndpointsResponse> cachedEndpointsResponse = await _endpointsProvider.GetCachedEndpoints().ConfigureAwait(false);
            // The cached response is explicitly converted to its GetEndpointsResponse payload
            // before the URLs are read.
            var getEndpointsResponse = (GetEndpointsResponse)cachedEndpointsResponse;
            var contentUri = new UriBuilder(getEndpointsResponse.contentUrl) { Path = path };
            if (!string.IsNullOrEmpty(query))
            {
                contentUri.Query = query;
            }
            return contentUri.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Resolves the base URL for every call in this service. It prefers uploadServiceUrl and
        /// falls back to contentUrl when that is null or empty, recording which one was used.
        /// </summary>
        private async Task<string> GetUploadUrl(string path, string query = null)
        {
            AmazonHttpResponse<GetEndpointsResponse> cachedEndpointsResponse = await _endpointsProvider.GetCachedEndpoints().ConfigureAwait(false);
            var getEndpointsResponse = (GetEndpointsResponse)cachedEndpointsResponse;

            // The emptiness test here and the one below must agree, or the health metric would
            // report a different URL than the one used.
            string url = string.IsNullOrEmpty(getEndpointsResponse.uploadServiceUrl)
                ? getEndpointsResponse.contentUrl
                : getEndpointsResponse.uploadServiceUrl;

            if (string.IsNullOrEmpty(getEndpointsResponse.uploadServiceUrl))
            {
                // Fallback to content url if necessary
                App.AddHealthMetricWithPivot(
                    HealthMetrics.Endpoints.MultipartUpload,
                    Pivots.Endpoints.FallbackContentUrl);
            }
            else
            {
                // Otherwise, increment success metric for using the correct url
                App.AddHealthMetricWithPivot(
                    HealthMetrics.Endpoints.MultipartUpload,
                    Pivots.Endpoints.UploadUrl);
            }

            // UriBuilder.Path replaces any path already on the base URL, so only its scheme, host
            // and port are kept.
            var contentUri = new UriBuilder(url) { Path = path };
            if (!string.IsNullOrEmpty(query))
            {
                contentUri.Query = query;
            }
            return contentUri.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Sets the part's content headers and wraps the part's ids, size, MD5 and body into an
        /// UploadPartRequest.
        /// </summary>
        private UploadPartRequest CreateUploadPartRequest(AmazonStreamContent streamContent, string md5,
            MultipartUploadRecord multipartUploadRecord)
        {
            multipartUploadRecord.Md5 = md5;
            // When there is no MD5, a random GUID in "n" format (32 hex digits, no dashes) is used
            // as the form-data file name.
            streamContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
            {
                Name = "file",
                FileName = md5 ?? Guid.NewGuid().ToString("n")
            };
            // The declared length comes from the record's Size, so the stream must yield exactly
            // that many bytes for the request to be valid.
            streamContent.Headers.ContentLength = multipartUploadRecord.Size;
            streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            // Content-MD5 is set only for a non-blank hash; the x-amzn-part-md5 header below is
            // always added with whatever md5 holds.
            if (!String.IsNullOrWhiteSpace(md5))
            {
                streamContent.Headers.ContentMD5 = md5.ToByteArray();
            }

            var uploadPartRequest = new UploadPartRequest
            {
                UploadId = multipartUploadRecord.UploadId,
                NodeId = multipartUploadRecord.NodeId,
                PartNumber = multipartUploadRecord.PartId,
                PartSize = multipartUploadRecord.Size,
                Headers = new NameValueCollection { { "x-amzn-part-md5", md5 } },
                Content = streamContent
            };
            return uploadPartRequest;
        }

        /// <summary>
        /// The callback given to SlidingReadTimeout. It builds a timeout exception whose message
        /// states the configured limit, records a health metric for the reason, and passes the
        /// exception to s.Cancel so the stream stops the transfer.
        /// </summary>
        private void UploadTimeout(CancellableStream s, ObservableStreamTimeoutReason reason)
        {
            switch (reason)
            {
                // Raised when no read finishes within CloudDriveServiceUploadTimeoutInSeconds.
                case ObservableStreamTimeoutReason.ReadTimeout:
                    var timeoutException = new ObservableStreamTimeoutException(
                        $"{s} timed out because {reason} of longer than {_appSettings.CloudDriveServiceUploadTimeoutInSeconds} seconds",
                        reason);
                    App.AddHealthMetric(HealthMetrics.Timeout.UploadPartReadTimeout);
                    s.Cancel(timeoutException);
                    break;
                // Raised after MaxConsecutiveSlowUploadEvents reads slower than the configured
                // minimum bytes per second, as set up in UploadPart.
                case ObservableStreamTimeoutReason.SlowConnection:
                    var slowTimeoutException = new ObservableStreamTimeoutException(
                        $"{s} timed out because {reason} of slower than {_appSettings.CloudDriveServiceUploadMinTransferBytesPerSecond} bytes/second",
                        reason);
                    App.AddHealthMetric(HealthMetrics.Timeout.UploadPartSlowConnection);
                    s.Cancel(slowTimeoutException);
                    break;
                // Any other enum value is rejected instead of being ignored, so a new timeout
                // reason cannot pass without handling.
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }
    }
}
