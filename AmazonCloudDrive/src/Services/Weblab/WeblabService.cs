/*
 * Sends weblab requests over the injected HttpClient, either fetching assignments for named
 * weblabs or recording triggers. Both public calls follow the same path. FillBaseRequest stamps
 * the session, customer, marketplace, stage and client-id header onto the request object.
 * WeblabRequestToHttpRequestMessage then turns those fields into a query string and headers, while
 * only the list goes into the JSON body. The response is read back as an AmazonHttpResponse. The
 * endpoint host is resolved on every request, so localization changes apply to the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Weblab.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Amazon.CloudDrive.Services.Weblab
{
	public class WeblabService : IWeblabService
	{
		private readonly HttpClient _httpClient;
		private readonly IWeblabEndpointsBuilder _weblabEndpointsBuilder;
		private readonly Mutable<ICustomerInfo> _customerInfo;
		private readonly IDomainProvider _domainProvider;

		private const string ClientId = "<client-id>";
		private const string GetWeblabAssignmentsPath = "/mwl/assignments/v2";
		private const string RecordTriggersPath = "/mwl/triggers/v2";
		private const string WebLabStage = "production";

		public WeblabService([NotNull] HttpClient httpClient, [NotNull] IWeblabEndpointsBuilder weblabEndpointsBuilder, [NotNull] Mutable<ICustomerInfo> customerInfo, [NotNull] IDomainProvider domainProvider)
		{
			_httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
			_weblabEndpointsBuilder = weblabEndpointsBuilder ?? throw new ArgumentNullException(nameof(weblabEndpointsBuilder));
			_customerInfo = customerInfo ?? throw new ArgumentNullException(nameof(customerInfo));
			_domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
		}

		public async Task<AmazonHttpResponse<GetWeblabAssignmentsResponse>> GetWeblabAssignments([NotNull] IEnumerable<string> weblabNames)
		{
			if (weblabNames == null) throw new ArgumentNullException(nameof(weblabNames));
			var request = new GetWeblabAssignmentsRequest()
			{
				Weblabs = weblabNames.ToList()
			};

			FillBaseRequest(request);

			// The anonymous object makes the JSON body just {"weblabs": [...]}, while the base
			// fields travel in the URL query instead.
			var httpRequestMessage = WeblabRequestToHttpRequestMessage(request, new { weblabs = request.Weblabs }, GetWeblabAssignmentsPath, "GetWeblabAssignments");


			// The response is disposed when the method returns, after its body has been read.
			using var httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
			return await httpResponseMessage.TryReadAsAmazonResponseAsync<GetWeblabAssignmentsResponse>().ConfigureAwait(false);
		}


		public async Task<AmazonHttpResponse<GetWeblabAssignmentsResponse>> RecordTriggers([NotNull] IEnumerable<Trigger> triggers)
		{
			if (triggers == null) throw new ArgumentNullException(nameof(triggers));
			var request = new RecordTriggersRequest()
			{
				Triggers = triggers.ToList(),
			};

			FillBaseRequest(request);

			var httpRequestMessage = WeblabRequestToHttpRequestMessage(request, new { triggers = request.Triggers }, RecordTriggersPath, "RecordTriggers");

			using var httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);

			// A 204 response carries no body to parse, so the result is built from the status,
			// request and header data alone.
			if (httpResponseMessage.StatusCode == HttpStatusCode.NoContent)
			{
				return new AmazonHttpResponse<GetWeblabAssignmentsResponse>()
				{
					RequestUrl = httpResponseMessage.RequestMessage?.RequestUri?.ToString(),
					RequestMethod = httpResponseMessage.RequestMessage?.Method?.ToString(),
					StatusCode = httpResponseMessage.StatusCode,
					ETag = httpResponseMessage.Headers?.ETag?.ToString(),
					AmazonRequestId = httpResponseMessage.Headers.GetValue("x-amzn-RequestId")
				};
			}

			return await httpResponseMessage.TryReadAsAmazonResponseAsync<GetWeblabAssignmentsResponse>().ConfigureAwait(false);
		}

		private void FillBaseRequest<T>(T request) where T : WeblabRequestBase
		{
			request.SessionId = App.WeblabSessionId;
			// The customer delegate is invoked on each request, so the id of the current customer
			// is used.
			request.DirectedId = _customerInfo().CustomerId;
			request.MarketplaceId = _domainProvider.GetMarketplaceId();
			request.Stage = WebLabStage;
			request.Headers = new System.Collections.Specialized.NameValueCollection
			{
				{ "x-client-id", ClientId }
			};
		}

		private HttpRequestMessage WeblabRequestToHttpRequestMessage(WeblabRequestBase weblabRequest, object obj, string path, string methodName)
		{
			var query = weblabRequest.ToUrlEncodedQuery();
			var contentUrl = GetContentUrl(path, query);
			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, contentUrl);
			httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			httpRequestMessage.Properties.Add("MethodName", methodName);
			httpRequestMessage.Content = new StringContent(CreateJsonContent(obj), Encoding.UTF8, "application/json");
			// Clearing CharSet drops the charset parameter that StringContent adds, so
			// Content-Type is sent as plain application/json.
			httpRequestMessage.Content.Headers.ContentType.CharSet = String.Empty;
			var headers = weblabRequest.Headers ?? new System.Collections.Specialized.NameValueCollection();
			// Each collection entry becomes a request header; with FillBaseRequest, that is the
			// x-client-id header.
			foreach (var key in headers!.Keys!)
			{
				httpRequestMessage.Headers.Add((string)key, headers[(string)key]);
			}
			return httpRequestMessage;
		}

		private string GetContentUrl(string path, string query = null)
		{
			var builder = new UriBuilder(_weblabEndpointsBuilder.GetWeblabEndpoint()) { Path = path };
			if (!string.IsNullOrEmpty(query))
			{
				builder.Query = query;
			}
			return builder.Uri.ToString();
		}

		private string CreateJsonContent(object obj)
		{
			// DefaultContractResolver keeps property names exactly as declared, so the lower-case
			// anonymous names are sent unchanged.
			var jsonSerializerSettings = new JsonSerializerSettings
			{
				ContractResolver = new DefaultContractResolver()
			};

			return JsonConvert.SerializeObject(obj, jsonSerializerSettings);
		}
	}
}
