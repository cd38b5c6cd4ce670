/*
 * Sends file content and node metadata to the drive service: it overwrites a file's content,
 * resumes a partial upload, patches or restores a node, and posts new file metadata. Each method
 * resolves an endpoint URL asynchronously, builds its request through CreateRequest, and then
 * either sends it through Client or passes it to UploadFileWithTimeoutAsync. That upload helper
 * takes a callback that wraps or adjusts the content it builds from the stream before sending.
 * Every result is read back as a typed response wrapper.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsService
    {
        public virtual async Task<AmazonHttpResponse<TResult>> OverwriteFile<TResult>(
            CloudDriveFileMetadata metadata,
            string nodeId,
            Stream rawStream,
            string md5,
            bool enforceContentVersion,
            int previousContentVersion,
            CancellationToken cancellationToken)
            where TResult : Node, IUploadConflictNode, new()
        {
            // Cancellation is checked before any URL lookup or request building. A seekable stream
            // is rewound so the whole file is sent even if it was read earlier; a non-seekable
            // stream is sent from wherever it currently stands.
            cancellationToken.ThrowIfCancellationRequested();
            if (rawStream.CanSeek)
            {
                rawStream.Seek(0, SeekOrigin.Begin);
            }

            var addUrl = await GetContentUrl("nodes/" + nodeId + "/content").ConfigureAwait(false);

            // Ignoring nulls leaves unset metadata properties out of the JSON instead of sending
            // them as explicit nulls.
            var serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            HttpContent metadataContent = AddJsonObjectContent(metadata, serializerSettings);
            metadataContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "metadata" };

            AmazonHttpRequestProperties requestProperties = ConvertStreamToProperties(rawStream, HealthMetrics.Request.ResumableUploadOverwrite);
            HttpRequestMessage request = CreateRequest(HttpMethod.Put, addUrl, requestProperties);
            if (enforceContentVersion)
            {
                // This makes the PUT conditional on the content version the caller last saw. The
                // number is wrapped in quotes to form an entity tag, so version 7 is sent as
                // If-Match: "7".
                request.Headers.IfMatch.Add(new EntityTagHeaderValue("\"" + previousContentVersion + "\""));
            }

            // The callback receives the content built from the stream and returns a multipart
            // form. The captured metadata part goes first and the file part second.
            var response = await UploadFileWithTimeoutAsync<TResult>(rawStream, md5, request, cancellationToken, (c) =>
            {
                var multipartContent = new MultipartFormDataContent();
                multipartContent.Add(metadataContent);
                multipartContent.Add(c);
                return multipartContent;
            }).ConfigureAwait(false);
            return response;
        }

        public virtual async Task<AmazonHttpResponse<Node>> PatchNode(string nodeId, INodeChange nodeChanges)
        {
            var addUrl = await GetMetadataUrl("nodes/" + nodeId).ConfigureAwait(false);
            // The PATCH verb is built from its name rather than taken from a static HttpMethod
            // member.
            var request = CreateRequest(new HttpMethod("PATCH"), addUrl, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.PatchNode });
            var serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var metadataContent = AddJsonObjectContent(nodeChanges, serializerSettings);
            metadataContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "metadata" };
            // The JSON part becomes the whole body, with no multipart wrapper, even though it
            // carries the form-data disposition header.
            request.Content = metadataContent;
            var nodeResponse = await Client.SendAsync(request).ConfigureAwait(false);
            return await nodeResponse.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
        }

        public virtual async Task<AmazonHttpResponse<Node>> RestoreTrashedNode(string nodeId)
        {
            // An empty id would otherwise produce the path "trash//restore".
            Require.IsNotNullOrEmpty(nodeId, nameof(nodeId));
            var url = await GetMetadataUrl("trash/" + nodeId + "/restore").ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Post, url);
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
        }

        public virtual async Task<AmazonHttpResponse<TResult>> ResumeFile<TResult>(
            GetNodeResumeResponse resumeInfo,
            Stream rawStream,
            string md5,
            CancellationToken cancellationToken)
            where TResult : Node, IUploadConflictNode, new()
        {
            // Resuming starts partway through the stream, so the stream must support seeking.
            if (!rawStream.CanSeek)
            {
                throw new ArgumentException("The stream passed into 'rawStream' was not seekable.", nameof(rawStream));
            }

            cancellationToken.ThrowIfCancellationRequested();
            AmazonHttpRequestProperties requestProperties = ConvertStreamToProperties(rawStream, HealthMetrics.Request.ResumableUploadResume);
            HttpRequestMessage request = CreateRequest(HttpMethod.Put, resumeInfo.ContentLink.AbsoluteUri, requestProperties);
            // The stream is positioned past the bytes the server already holds, so only the
            // remainder is read and sent.
            rawStream.Seek(resumeInfo.ReceivedBytes, SeekOrigin.Begin);

            var response = await UploadFileWithTimeoutAsync<TResult>(rawStream, md5, request, cancellationToken, (c) =>
            {
                // With a stream length of 1000 and ReceivedBytes of 400, the header is bytes
                // 400-999/1000 and the Content-Length is 600.
                c.Headers.ContentRange = new ContentRangeHeaderValue(resumeInfo.ReceivedBytes, rawStream.Length - 1, rawStream.Length);
                c.Headers.ContentLength = rawStream.Length - resumeInfo.ReceivedBytes;
                return c;
            }).ConfigureAwait(false);
            return response;
        }

        public virtual async Task<AmazonHttpResponse<Node>> SetFileMetadata(string contentUrl, CloudDriveFileMetadata metadata)
        {
            // The metadata is POSTed to the nodes collection as a single JSON body. The contentUrl
            // argument does not appear in the request.
            var request = CreateRequest(HttpMethod.Post, await GetMetadataUrl("nodes").ConfigureAwait(false));

            var serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            HttpContent content = AddJsonObjectContent(metadata, serializerSettings);
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "metadata" };
            request.Content = content;
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
        }
    }
}
