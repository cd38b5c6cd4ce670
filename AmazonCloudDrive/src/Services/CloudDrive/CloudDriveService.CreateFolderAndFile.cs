/*
 * Issues the drive API calls in this part of CloudDriveService: paging the re-upload list,
 * fetching account endpoints, creating folders and uploading files. Each call names its request
 * for metrics through AmazonHttpRequestProperties, builds a request with CreateRequest, sends it
 * and wraps the reply with TryReadAsAmazonResponseAsync. File creation sends a multipart body of
 * JSON metadata followed by the file content. The private upload helper wraps the source stream in
 * cancellation, sliding read-timeout and throttling layers, and reports its outcome only through a
 * TaskCompletionSource that the timeout callback can also settle. DownloadStream is a nested
 * stream wrapper that can report a length and position the wrapped stream cannot, and can own its
 * HTTP response.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Threading.Tasks;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.ReUpdate.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService , ICloudDriveService, IEndpointsService
    {
        /// <summary>
        /// Fetches one page of the re-upload list; pass the token from a previous page as
        /// startToken to continue.
        /// </summary>
        public async Task<AmazonHttpResponse<NodeIdListResponse>> GetReupdateList(
            string startToken = null,
            int limit = 200)
        {
            const string url = "https://drive.example/drive/v1/account/reupdateList";

            var properties = new AmazonHttpRequestProperties()
            {
                MethodName = HealthMetrics.Request.GetNodesToUpload
            };

            // With startToken null and limit 200 the query becomes
            // "?resourceVersion=V2&limit=200"; the nulls passed for filters, sort, assetMapping
            // and tempLink keep those keys out.
            var requestUrl = url + BuildListQueryParameters(null, startToken, null, limit, null, null);
            var request = CreateRequest(HttpMethod.Get, requestUrl, properties);

            var response = await Client.SendAsync(request).ConfigureAwait(false);
            var obj = await response.TryReadAsAmazonResponseAsync<NodeIdListResponse>().ConfigureAwait(false);
            return obj;
        }

        /// <summary>
        /// Values are inserted exactly as given, with no escaping, and each present key is followed
        /// by '&amp;'. resourceVersion is always written, so the result always starts with '?'.
        /// </summary>
        private string BuildListQueryParameters(
            string filters = null,
            string startToken = null,
            string sort = null,
            int? limit = null,
            string assetMapping = null,
            bool? tempLink = null,
            string resourceVersion = "V2")
        {
            string queryString = $"?resourceVersion={resourceVersion}&";
            if (filters != null)
            {
                queryString += $"filters={filters}&";
            }
            if (startToken != null)
            {
                queryString += $"startToken={startToken}&";
            }
            if (sort != null)
            {
                queryString += $"sort={sort}&";
            }
            if (limit != null)
            {
                queryString += $"limit={limit}&";
            }
            if (assetMapping != null)
            {
                queryString += $"assetMapping={assetMapping}&";
            }
            if (tempLink != null)
            {
                // A bool formats as "True" or "False", capitalised, in the query.
                queryString += $"tempLink={tempLink}&";
            }
            // Strips the trailing '&' left by the last appended pair.
            queryString = queryString.TrimEnd('?', '&');
            return queryString;
        }

        /// <summary>
        /// Wraps a response body so a length known from elsewhere can be reported, and counts bytes
        /// read when the inner stream cannot give a position.
        /// </summary>
        private class DownloadStream : DelegatingStream
        {
            private long? _length = null;
            private long _position = 0;
            private HttpResponseMessage _response;
            private bool _disposeResponse;

            public DownloadStream(Stream innerStream, HttpResponseMessage response, bool disposeResponse = true) : base(innerStream, true)
            {
                _response = response;
                _disposeResponse = disposeResponse;
            }

            /// <summary>
            /// The response is released only on an explicit dispose and only when ownership was
            /// passed in, before the wrapped stream is released.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (_disposeResponse)
                    {
                        _response?.Dispose();
                    }
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Passing null clears a set length, so Length and CanSeek fall back to the inner
            /// stream.
            /// </summary>
            public void SetLength(long? value)
            {
                _length = value;
            }

            public override void SetLength(long value)
            {
                _length = value;
            }

            /// <summary>
            /// Only reads through this override add to the local position count.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                var n = base.Read(buffer, offset, count);
                _position += n;
                return n;
            }

            /// <summary>
            /// Reports seekable once a length is set, even if the inner stream is not.
            /// </summary>
            public override bool CanSeek => _length != null || base.CanSeek;

            public override long Length => _length ?? base.Length;

            public override long Position { 
                get => base.CanSeek ? base.Position : _position;
                // The setter writes through to the inner stream first, then records the same value
                // locally.
                set => _position = base.Position = value;
            }
        }

        /// <summary>
        /// Posts folder metadata as JSON, reads the reply in its legacy shape, then passes it to
        /// TryGetCompleteNode to produce the returned Node response.
        /// </summary>
        public async Task<AmazonHttpResponse<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> CreateFolder(
            CloudDriveFolderMetadata metadata,
            string localId)
        {
            const string url = "https://drive.example/drive/v1/nodes";

            var metadataSerialized = JsonConvert.SerializeObject(metadata);

            var properties = new AmazonHttpRequestProperties()
            {
                MethodName = HealthMetrics.Request.CdsPostNode
            };

            // A null localId concatenates nothing, so the URL stays bare; "abc" gives
            // "...nodes?localId=abc".
            var requestUrl = url + (localId != null ? "?localId=" + localId : null);
            var request = CreateRequest(HttpMethod.Post, requestUrl, properties);

            // StringContent sets its own default text content type here.
            request.Content = new StringContent(metadataSerialized);
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            var obj = await response.TryReadAsAmazonResponseAsync<LegacyUploadResponseNode>().ConfigureAwait(false);
            var realObj = await TryGetCompleteNode(obj).ConfigureAwait(false);
            return realObj;
        }

        /// <summary>
        /// Stops before any work if already cancelled, then builds the metadata part, resolves the
        /// upload URL and hands the request and stream to the upload helper.
        /// </summary>
        public async Task<AmazonHttpResponse<TResult>> CreateFile<TResult>(
            CloudDriveFileMetadata metadata,
            Stream rawStream,
            string localId,
            SuppressFileUpload? suppress = null,
            CancellationToken cancellationToken = default(CancellationToken))
            where TResult : Node, IUploadConflictNode, new()
        {
            // create multi-part content,
            // first part json property

            cancellationToken.ThrowIfCancellationRequested();

            HttpContent metadataContent;

            #pragma warning disable CS0618 // Seeking a stream to position 0 is okay as it has always been the case
            // Rewinds a seekable stream so a stream already read is sent from its start; a
            // non-seekable one is sent from wherever it stands.
            if (rawStream.CanSeek)
                rawStream.Seek(0, SeekOrigin.Begin);
            #pragma warning restore CS0618 

            // Null metadata properties are left out of the JSON rather than sent as null.
            var serializeSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            metadataContent = AddJsonObjectContent(metadata, serializeSettings);

            metadataContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "metadata"
            };

            // second part content file
            var url = await this.GetUploadUrl(localId, suppress).ConfigureAwait(false);
            var properties = ConvertStreamToProperties(rawStream, HealthMetrics.Request.ResumableUploadCreate);
            var request = CreateRequest(HttpMethod.Post, url, properties);

            // Defers building the multipart body until the file content exists, keeping the
            // metadata part first and the file part second.
            Func<HttpContent, HttpContent> contentPacker = (HttpContent) => new MultipartContent()
            {
                metadataContent,
                HttpContent
            };

            return await this.UploadFileWithTimeoutAsync<TResult>(rawStream, metadata.Md5, request, cancellationToken, contentPacker)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Does not throw: success, cancellation and failure all go into tcs, and TrySet calls mean
        /// whichever of this method or the timeout callback settles it first wins.
        /// </summary>
        private async Task UploadFileWithTimeoutAsync<TResult>(TaskCompletionSource<AmazonHttpResponse<TResult>> tcs, Stream rawStream, string md5, HttpRequestMessage request, CancellationToken cancellationToken, Func<HttpContent, HttpContent> contentPacker)
            where TResult : class, new()
        {
            try
            {
                // Layers read from the outermost: content reads the throttled stream, which reads
                // the timed, cancellable wrapper over rawStream; the using blocks dispose them in
                // reverse.
                using (var overallStream = new CancellableStream(rawStream, cancellationToken, false))
                using (overallStream.SlidingReadTimeout(
                    TimeSpan.FromSeconds(_appSettings.CloudDriveServiceUploadTimeoutInSeconds),
                    _appSettings.CloudDriveServiceUploadMinTransferBytesPerSecond,
                    _appSettings.MaxConsecutiveSlowUploadEvents,
                    (s, reason) => this.UploadTimeout(tcs, s, reason))
                )
                using (var throttledStream = new ThrottledStream(overallStream, _getMaxUploadBytesPerSecond, _getMaxSleepTimeInMilliseconds, false))
                using (var conetnt = this.CreateFileUploadStreamContent(throttledStream, md5, cancellationToken))
                {
                    request.Content = contentPacker(conetnt);
                    // Adds the app name and version as a User-Agent product.
                    request.Headers?.UserAgent.Add(new ProductInfoHeaderValue(_appInfo.HttpUserAgentName, _appInfo.Version));
                    // Uploads go through _fileTransferClient, not the Client used by the other
                    // calls.
                    var response = await UploadFileWithTimeoutAsync<TResult>(_fileTransferClient, request).ConfigureAwait(false);
                    tcs.TrySetResult(response);
                }
            }
            catch (OperationCanceledException)
            {
                tcs.TrySetCanceled();
            }
            catch (AggregateException ex)
            {
                // Unwraps to the innermost exception so awaiting callers see the original error.
                tcs.TrySetException(ex.GetBaseException());
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
        }

        /// <summary>
        /// Explicit interface member, reachable only through an IEndpointsService reference; a
        /// plain GET with no query string.
        /// </summary>
        async Task<AmazonHttpResponse<GetEndpointsResponse>> IEndpointsService.GetEndpoints()
        {
            const string url = "https://drive.example/drive/v1/account/endpoint";
            var properties = new AmazonHttpRequestProperties()
            {
                MethodName = HealthMetrics.Request.GetEndpoint
            };

            var request = CreateRequest(HttpMethod.Get, url, properties);
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<GetEndpointsResponse>().ConfigureAwait(false);
        }
    }
}
