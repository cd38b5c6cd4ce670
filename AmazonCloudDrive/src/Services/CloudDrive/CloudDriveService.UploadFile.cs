/*
 * Uploads a stream either as a new node or as a new version of an existing node, and defines
 * exceptions for upload outcomes. UploadFile rewinds the stream when it can, picks the endpoint
 * and health-metric request type from the HTTP method, then resolves the upload URL and appends
 * the metadata query. It builds the request with the MD5 and a generated id header, and hands it
 * to UploadFileWithTimeoutAsync. Every failure is rethrown unchanged, and only POST uploads write
 * crash logs.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using NullGuard;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsService
    {
        public async Task<AmazonHttpResponse<T>> UploadFile<T>(UploadRequest metadata, Stream rawStream, [NullGuard.AllowNull] string? md5 = null, CancellationToken cancellationToken = default) where T : Node, IUploadConflictNode, new()
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Rewinding means bytes already read from a seekable stream are still sent. A
            // non-seekable stream is sent from its current position.
            if (rawStream.CanSeek)
                rawStream.Seek(0, SeekOrigin.Begin);

            string endpoint = null;
            HealthMetrics.Request requestType = HealthMetrics.Request.Unknown;
            // PUT targets an existing node by NodeId, and any other method counts as PostNode. For
            // example, ResourceVersion "v2" and NodeId "abc" give "v2/upload/abc".
            if (metadata.Method == HttpMethod.Put)
            {
                endpoint = metadata.ResourceVersion + "/upload/" + metadata.NodeId;
                requestType = HealthMetrics.Request.PutNode;
            }
            else
            {
                endpoint = metadata.ResourceVersion + "/upload";
                requestType = HealthMetrics.Request.PostNode;
            }
            string query = metadata.ToUrlEncodedQuery();
            // The query is appended after GetUploadUrl, so the resolver sees only the path.
            endpoint = await GetUploadUrl(endpoint).ConfigureAwait(false) + query;

            var props = ConvertStreamToProperties(rawStream, requestType);
            var message = CreateRequest(metadata.Method, endpoint, props);
            // One GUID fills both the request-id and trace-id headers, so the two match.
            string traceIds = Guid.NewGuid().ToString();
            message.Headers.Add(UploadHeaderMD5, md5);
            message.Headers.Add(UploadHeaderRequestId, traceIds);
            message.Headers.Add(UploadHeaderTraceId, traceIds);

            try
            {
                return await UploadFileWithTimeoutAsync<T>(rawStream, md5, message, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when
                (
                    ex is TaskCanceledException or
                    HttpRequestException or
                    ObservableStreamTimeoutException or
                    ObjectDisposedException
                )
            {

                // PUT uploads are rethrown without any metric or crash log.
                if (requestType != HealthMetrics.Request.PostNode)
                {
                    throw;
                }

                // Only an HttpRequestException is logged from this group. The metric is added only
                // when there is an inner exception, and its type name becomes the dimension.
                if (ex is HttpRequestException httpExInner)
                {
                    if (httpExInner.InnerException != null)
                    {
                        App.AddHealthMetricWithDimensions(HealthMetrics.PostNodeExceptions.HttpRequestException, 1, new Dictionary<Enum, object>
                        {
                            { Pivots.Info.Name, httpExInner.InnerException.GetType().Name }
                        });

                    }
                    App.WriteCrashLog(HealthMetrics.Crash.PostNode, httpExInner, null, null);
                }
                throw;
            }
            catch (Exception ex)
            {
                // This catches exceptions outside the filtered group.
                if (requestType == HealthMetrics.Request.PostNode)
                {
                    App.WriteCrashLog(HealthMetrics.Crash.PostNode, ex, null, null);
                }
                throw;
            }
        }
    }

    [ExcludeFromCodeCoverage]
    public class FileUploadNameConflictException : Exception
    {
        public FileUploadNameConflictException([DisallowNull] String message) : base(message) { }
    }

    public class FileSkippedException : Exception
    {
        public FileSkippedException([DisallowNull] String message) : base(message) { }
    }

    [ExcludeFromCodeCoverage]
    public class FileIgnoredPreUploadException : Exception
    {
        [JetBrains.Annotations.NotNull]
        public Node Node { get; private set; }
        /// <summary>
        /// Node holds the node that was ignored before upload, so callers can tell which one it
        /// was.
        /// </summary>
        public FileIgnoredPreUploadException([DisallowNull] String message, [DisallowNull] Node node) : base(message)
        {
            Node = node;
        }
    }
}
