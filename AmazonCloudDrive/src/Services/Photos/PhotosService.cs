/*
 * Builds and sends HTTP requests for three photos endpoints: account features, collage narratives
 * and the subscription. Each public method resolves a base URL from the cached endpoints, creates
 * a request tagged with a health-metrics method name, sends it through the inherited Client and
 * reads the typed response. Only the account-features call can be routed to the alternate photos
 * BFF host, which is chosen by a remote experiment. The collage and subscription calls always use
 * the metadata URL.
 */
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.Weblab;
using Autofac;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Photos
{
    public sealed class PhotosService : BaseService, IPhotosService
    {
        private readonly Mutable<ICustomerInfo> _customerInfo;
        private readonly IEndpointsProvider _endpointsProvider;
        private readonly IAppSettings _appSettings;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        /// <summary>
        /// Path prefix prepended to the collage narrative route.
        /// </summary>
        private const string SuliPrefix = "drive/v2/memories/v1";

        public PhotosService(
            [NotNull] IHttpClient httpClient,
            [NotNull] Mutable<ICustomerInfo> customerInfo,
            [NotNull] IEndpointsProvider endpointsProvider,
            [NotNull] IAppSettings appSettings,
            [NotNull] IRemoteExperimentHelper remoteExperimentHelper)
            : base(httpClient)
        {
            _customerInfo = customerInfo;
            _endpointsProvider = endpointsProvider;
            _appSettings = appSettings;
            _remoteExperimentHelper = remoteExperimentHelper;
        }

        public async Task<AmazonHttpResponse<AccountFeaturesResponse>> GetAccountFeatures()
        {
            // The customer id comes from the mutable customer info at call time, so it reflects
            // whichever customer is current when the method runs.
            NameValueCollection queryParams = new()
            {
                { "customerId", _customerInfo.TryInvoke().CustomerId },
                { "features", "upsell" }
            };
            const string path = "photoapp/v3/account/features/DESKTOP";

            var (getUrl, usingPhotosBff) = await GetPhotosBffUrl(path, queryParams.ToUrlEncodedQuery()).ConfigureAwait(false);

            // A distinct metric name per host keeps health metrics for the BFF route separate from
            // the metadata route.
            var healthMetricsRequest = usingPhotosBff ?
                HealthMetrics.Request.GetAccountFeaturesPhotosBff :
                HealthMetrics.Request.GetAccountFeatures;

            var request = CreateRequest(HttpMethod.Get, getUrl, new AmazonHttpRequestProperties
            {
                MethodName = healthMetricsRequest
            });

            // The response is disposed when the method returns, after its content has been read.
            using var response = await Client.SendAsync(request).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<AccountFeaturesResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Each given node id is passed into the request body; params lets callers pass ids
        /// individually or as an array.
        /// </summary>
        public async Task<AmazonHttpResponse<CollageNarrativeResponse>> CreateCollageNarrative(
            [NotNull] params string[] nodeIds)
        {
            var body = new CollageNarrativeRequest(nodeIds);
            var topLevelUrl = await GetUrl(SuliPrefix + "/collage/narratives").ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Post, topLevelUrl, new AmazonHttpRequestProperties
            {
                MethodName = HealthMetrics.Request.CreateCollageNarrative
            });
            // The body is serialized as JSON content on the POST.
            request.Content = AddJsonObjectContent(body);

            using var response = await Client.SendAsync(request).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<CollageNarrativeResponse>().ConfigureAwait(false);
        }

        public async Task<AmazonHttpResponse<GetSubscriptionResponse>> GetSubscription()
        {
            var url = await GetUrl("drive/v2/photos-subscriptions/subscriptions").ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, url, new AmazonHttpRequestProperties
            {
                MethodName = HealthMetrics.Request.GetSubscription
            });
            using var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<GetSubscriptionResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the URL and whether the BFF host was used. For example, with treatment "T1" but
        /// a blank photosBFFUrl, it falls back to metadataUrl and reports false.
        /// </summary>
        private async Task<(string getUrl, bool usingPhotosBff)> GetPhotosBffUrl(string path, string? query = null)
        {
            var endpointsResponse = await _endpointsProvider.GetCachedEndpoints().ConfigureAwait(false);
            // The direct cast requires the cached object to be a GetEndpointsResponse; any other
            // type throws InvalidCastException.
            var getEndpointsResponse = (GetEndpointsResponse)endpointsResponse;
            var photosBffTreatment = _remoteExperimentHelper.GetTreatment(_appSettings.EnablePhotosBffUrl);
            // Both conditions must hold; an enabled experiment alone is not enough without a
            // configured BFF URL.
            var usingPhotosBff = photosBffTreatment == "T1" && 
                                 !string.IsNullOrWhiteSpace(getEndpointsResponse.photosBFFUrl);
            var metadataUrl = usingPhotosBff
                ? getEndpointsResponse.photosBFFUrl
                : getEndpointsResponse.metadataUrl;

            // Setting Path replaces any path already on the base URL, so only scheme, host and
            // port survive from the endpoint.
            var urlBuilder = new UriBuilder(metadataUrl)
            {
                Path = path
            };

            // A null or empty query leaves the URL without a query string.
            if (!string.IsNullOrEmpty(query))
            {
                urlBuilder.Query = query;
            }

            return (urlBuilder.ToString(), usingPhotosBff);
        }

        /// <summary>
        /// Same URL building as GetPhotosBffUrl, but without the experiment check, so it always
        /// targets metadataUrl.
        /// </summary>
        private async Task<string> GetUrl(string path, string? query = null)
        {
            var endpointsResponse = await _endpointsProvider.GetCachedEndpoints().ConfigureAwait(false);
            var getEndpointsResponse = (GetEndpointsResponse)endpointsResponse;

            var urlBuilder = new UriBuilder(getEndpointsResponse.metadataUrl)
            {
                Path = path
            };

            if (!string.IsNullOrEmpty(query))
            {
                urlBuilder.Query = query;
            }

            return urlBuilder.ToString();
        }
    }
}
