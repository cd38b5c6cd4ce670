/*
 * Calls the account routes of the Cloud Drive router service through the client held by
 * BaseService and turns each reply into an AmazonHttpResponse. GetEndpoints always goes to the
 * fixed router URL. SetupAccount, GetAccountInfo and GetQuota build their URL through
 * GetAccountUrl, which gets its host from GetCdrsEndpoint. GetCdrsEndpoint uses the endpoints
 * provider's cached metadataUrl when there is one. Each request is tagged with a Request method
 * name by CreateRequest before it is sent.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using static Amazon.CloudDrive.HealthMetrics;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Amazon CloudDrive Account Service
    /// </summary>
    public class CloudDriveAccountService : BaseService, ICloudDriveAccountService, IDisposable
    {
        /// <summary>
        /// Supplies the cached endpoints that pick the host for the account routes; it is set once
        /// in the constructor and never replaced.
        /// </summary>
        private readonly IEndpointsProvider _endpointsProvider;

        public CloudDriveAccountService(IHttpClient client, IEndpointsProvider endpointsProvider) : base(client)
        {
            // Both dependencies are required; a null for either throws ArgumentNullException
            // naming that parameter.
            if (client == null) { throw new System.ArgumentNullException("client", "[NullGuard] client is null."); }
            if (endpointsProvider == null) { throw new System.ArgumentNullException("endpointsProvider", "[NullGuard] endpointsProvider is null."); }
            _endpointsProvider = endpointsProvider;
        }

        /// <summary>
        /// Unlike the other account calls, this one ignores the cached endpoints and is the only
        /// one here that forwards a cancellation token.
        /// </summary>
        public async Task<AmazonHttpResponse<Model.GetEndpointsResponse>> GetEndpoints(CancellationToken cancellationToken = default)
        {
            var url = ServiceUrlProvider.getCloudDriveRouterServiceUrl() + "/account/endpoint";
            var request = CreateRequest(HttpMethod.Get, url, new AmazonHttpRequestProperties()
            {
                MethodName = Request.GetEndpoint
            });
            var response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var apiResponse = await response.TryReadAsAmazonResponseAsync<Model.GetEndpointsResponse>().ConfigureAwait(false);
            return apiResponse;
        }

        /// <summary>
        /// SetupAccount is used to create the folder structure that you use to store the file in Amazon Drive.
        /// </summary>
        public async Task<AmazonHttpResponse> SetupAccount()
        {
            var url = await GetAccountUrl().ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Post, url, new AmazonHttpRequestProperties()
            {
                MethodName = Request.SetupAccount
            });
            // The JSON body always carries the same major version and an ACTIVE status.
            request.Content = AddJsonObjectContent(new { majorVersion = "1.0.0", status = "ACTIVE" });
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            var apiResponse = await response.TryReadAsAmazonResponseAsync().ConfigureAwait(false);
            return apiResponse;
        }

        /// <summary>
        /// GetAccountinfo returns information about the account, like terms of use acceptance.
        /// </summary>
        public async Task<AmazonHttpResponse<Model.GetAccountInfoResponse>> GetAccountInfo()
        {
            var url = await GetAccountUrl().ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, url, new AmazonHttpRequestProperties()
            {
                MethodName = Request.GetAccountInfo
            });
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            // A null reply from the client yields an empty response object instead of trying to
            // read from null.
            if (response == null)
            {
                return new AmazonHttpResponse<Model.GetAccountInfoResponse>();
            }
            var apiResponse = await response.TryReadAsAmazonResponseAsync<Model.GetAccountInfoResponse>().ConfigureAwait(false);
            return apiResponse;
        }

        /// <summary>
        /// GetQuota returns the total quota assigned to the account and how much of the quota is currently being used.
        /// </summary>
        /// Note that "customerId" is deprecated, but still seems required for this API
        public async Task<AmazonHttpResponse<Model.CloudDriveAccountService.GetQuotaResponse>> GetQuota()
        {
            var url = await GetAccountUrl("quota").ConfigureAwait(false);
            // The resulting URL ends in "/account/quota?customerId=UNNEEDED".
            url += "?customerId=" + "UNNEEDED";
            var request = CreateRequest(HttpMethod.Get, url, new AmazonHttpRequestProperties()
            {
                MethodName = Request.GetQuota
            });
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            if (response == null)
            {
                return new AmazonHttpResponse<Model.CloudDriveAccountService.GetQuotaResponse>();
            }
            var apiResponse = await response.TryReadAsAmazonResponseAsync<Model.CloudDriveAccountService.GetQuotaResponse>().ConfigureAwait(false);
            return apiResponse;
        }
        
        private async Task<string> GetAccountUrl(string path = null)
        {
            // Trace: "quota" becomes "/quota", giving endpoint + "/account/quota"; "/quota" is
            // left as is; a null or empty path gives endpoint + "/account".
            if (!string.IsNullOrEmpty(path) && (!path.StartsWith("/", System.StringComparison.Ordinal)))
            {
                path = "/" + path;
            }
            return await GetCdrsEndpoint().ConfigureAwait(false) + "/account" + path;
        }

        private async Task<string> GetCdrsEndpoint()
        {
            // The router URL is the default and is kept whenever no cached metadataUrl is
            // available.
            var cdrsUrl = ServiceUrlProvider.getCloudDriveRouterServiceUrl();
            var endpointsResponse = await _endpointsProvider.GetCachedEndpoints().ConfigureAwait(false);
            var endpoints = (Model.GetEndpointsResponse)endpointsResponse;
            // Missing endpoints or a missing metadataUrl leave the default router URL unchanged.
            if (endpoints != null)
            {
                if(endpoints.metadataUrl != null)
                {
                    // The Uri constructor throws if metadataUrl is not an absolute URI.
                    var uri = new Uri(endpoints.metadataUrl);
                    // Only the scheme and host of metadataUrl are kept; its port, path and query
                    // are dropped, and the router path is appended.
                    cdrsUrl = uri.Scheme + "://" + uri.Host + ServiceUrlProvider.getCloudDriveRouterServicePath();
                }
            }
            return cdrsUrl;
        }

        /// <summary>
        /// Releases resources. GC's this.
        /// </summary>
        public void Dispose()
        {
            // Only finalization is suppressed; no resources are released here.
            GC.SuppressFinalize(this);
        }
    }
}
