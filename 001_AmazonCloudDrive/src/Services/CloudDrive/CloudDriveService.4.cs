using Amazon.Auth.Map;
using Amazon.CloudDrive.Services.Cloud;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsService
    {
        /// <summary>
        /// Asks the backend where an upload can resume, identified by a node id or a local id.
        /// </summary>
        public async Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume(string id, CloudDriveIdType resumeIdType = CloudDriveIdType.NodeId)
        {
            // The query key follows the id type: "localId" only for LocalId, and "nodeId" for
            // every other value.
            var uri = await GetContentUrl($"resume?{(resumeIdType == CloudDriveIdType.LocalId ? "localId" : "nodeId")}={id}").ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, uri, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.ResumableUploadGetResumeState });

            var response = await Client.SendAsync(request).ConfigureAwait(false);

            // A 204 carries no body to parse, so this builds the response by hand: zero received
            // bytes and a RETRY_LATER state, so callers see an upload state instead of empty data.
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                return new AmazonHttpResponse<GetNodeResumeResponse>
                {
                    RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                    RequestMethod = response?.RequestMessage?.Method?.ToString(),
                    StatusCode = System.Net.HttpStatusCode.NoContent,
                    AmazonRequestId = response?.Headers?.GetValue(UploadHeaderRequestId) ?? response?.Headers?.GetValue("x-amz-request-id"),
                    Data = new GetNodeResumeResponse { ReceivedBytes = default, UploadState = "RETRY_LATER" }
                };
            }

            return await response.TryReadAsAmazonResponseAsync<GetNodeResumeResponse>().ConfigureAwait(false);
        }

        public async Task<AmazonHttpResponse<GetPreferencesResponse>> GetPreferences()
        {
            var uri = await GetAccountUrl("preferences").ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, uri, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.GetPreferences });

            var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<GetPreferencesResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches one page of node ids to be updated again. The request counter goes up before any
        /// network work, so calls that throw are still counted.
        /// </summary>
        public async Task<AmazonHttpResponse<NodeIdListResponse>> GetReupdateList(string startToken, int limit)
        {
            // Added to track number of times this method is called
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RequestMade, 1);

            var uri = await GetMetadataUrl("upload/node").ConfigureAwait(false);

            // The start token pages through the list, and the limit caps each page. The final "V2"
            // argument is sent on every call.
            uri += BuildListQueryParameters(null, startToken, null, limit, null, null, "V2");

            var request = CreateRequest(HttpMethod.Get, uri, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.GetNodesToUpload });
            var response = await Client.SendAsync(request).ConfigureAwait(false);

            var results = await response.TryReadAsAmazonResponseAsync<NodeIdListResponse>().ConfigureAwait(false);

            // On success the metric adds the number of nodes returned, not 1, so it totals fetched
            // nodes across calls. A failure adds 1 per failed call.
            if (results.IsSuccessStatusCode)
            {
                // Added to track the number of nodes Node Updater fetches from the API call              
                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RequestSuccess, results.Data.Count);
            }
            else
            {
                // Added to track number of failures when making the list of the nodes that will be updated in the database.              
                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RequestFailure, 1);
            }

            return results;
        }

        public async Task<AmazonHttpResponse<SearchKeyResponse>> GetSearchKey(SearchContext searchContext, string filter = null, SortOrder sortOrder = default, uint? limit = null)
        {
            // The search key URL is always built with a limit of 1, whatever limit the caller
            // passes.
            var uri = await CreateSearchKeyUrl(searchContext: searchContext, filter: filter, sortOrder: sortOrder, limit: 1).ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Get, uri, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.GetSearchKey });

            var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<SearchKeyResponse>().ConfigureAwait(false);
        }

        public async Task<AmazonHttpResponse<GetUsageResponse>> GetUsage()
        {
            var uri = await GetAccountUrl("usage").ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, uri, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.GetUsage });

            var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<GetUsageResponse>().ConfigureAwait(false);
        }
    }
}
