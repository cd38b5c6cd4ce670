/*
 * Registers a source, moves a node to trash and posts folder metadata to Cloud Drive. Each call
 * first awaits an endpoint URL, builds the request from it through CreateRequest, sends it on the
 * shared Client and reads the reply into an AmazonHttpResponse with TryReadAsAmazonResponseAsync.
 * Every await uses ConfigureAwait(false), so continuations do not resume on the caller's captured
 * context.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsService
    {
        #region Setup

        public async Task<AmazonHttpResponse<SetupSourceResponse>> SetupSource(SetupSourceRequest requestObj)
        {
            // The account endpoint with the "source" path is the POST target, and the request
            // object is sent as its JSON body.
            var setupSourceUrl = await GetAccountUrl(path: "source").ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Post, setupSourceUrl, new AmazonHttpRequestProperties()
            {
                MethodName = HealthMetrics.Request.SetupSource
            });

            request.Content = AddJsonObjectContent(requestObj);

            var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<SetupSourceResponse>().ConfigureAwait(false);
        }

        #endregion

        #region Listing

        public async Task<AmazonHttpResponse<Node>> TrashNode(string nodeId, bool recurse)
        {
            var trashMetadataUrl = await GetMetadataUrl($"trash/{nodeId}").ConfigureAwait(false);

            if (recurse)
            {
                // The flag is added only when recurse is true; with false the PUT goes to the
                // plain trash URL.
                trashMetadataUrl += "?recurse=true";
            }
            
            var request = CreateRequest(HttpMethod.Put, trashMetadataUrl, new AmazonHttpRequestProperties()
            {
                MethodName = HealthMetrics.Request.TrashNode
            });
            
            var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
        }
        
        #endregion
        
        public async Task<AmazonHttpResponse<Node>> SetFolderMetadata(string newFolderName, CloudDriveFolderMetadata metadata)
        {
            var uploadUrl = await GetMetadataUrl("nodes").ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Post, uploadUrl);

            var content = AddJsonObjectContent(metadata, true);

            // Labels the JSON body as a form-data part named "metadata" before it is attached to
            // the request.
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "metadata"
            };

            request.Content = content;
            
            var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
        }
    }
}
