/*
 * Fetches a node's resumable-upload state and the account's preferences from the cloud drive
 * service. Each method resolves an endpoint URL, builds a GET request tagged with a health-metric
 * method name, sends it through the shared client and reads the reply into an AmazonHttpResponse.
 */
using Amazon.Auth.Map;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.ContentProps.Model;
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
        public async Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume(string id, CloudDriveIdType resumeIdType = CloudDriveIdType.NodeId)
        {
            // Any id type other than LocalId picks the nodeId query key, so id abc with LocalId
            // gives resume?localId=abc.
            var uri = await GetContentUrl($"resume?{(resumeIdType == CloudDriveIdType.LocalId ? "localId" : "nodeId")}={id}").ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, uri, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.ResumableUploadGetResumeState });

            var response = await Client.SendAsync(request).ConfigureAwait(false);

            // A 204 reply has no body to read, so a response is built here that tells the caller
            // to retry later, with zero received bytes.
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

            // Every status other than 204 is passed to TryReadAsAmazonResponseAsync.
            return await response.TryReadAsAmazonResponseAsync<GetNodeResumeResponse>().ConfigureAwait(false);
        }

        public async Task<AmazonHttpResponse<GetPreferencesResponse>> GetPreferences()
        {
            // Preferences come from the account endpoint, unlike resume lookups, which use the
            // content endpoint.
            var uri = await GetAccountUrl("preferences").ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, uri, new AmazonHttpRequestProperties { MethodName = HealthMetrics.Request.GetPreferences });

            var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<GetPreferencesResponse>().ConfigureAwait(false);
        }

    }
}
