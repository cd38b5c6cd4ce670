/*
 * Extension overloads that let an IHttpClient send a GET to a Uri or string address, or send any
 * request without passing a cancellation token.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services {

	public static class AmazonHttpClientExtensions {

		#region Public Methods

		public static Task<HttpResponseMessage> GetAsync(this IHttpClient http, System.Uri url,
			CancellationToken cancellationToken) {
			return http.SendAsync(new HttpRequestMessage(HttpMethod.Get, url), cancellationToken);
		}

		public static Task<HttpResponseMessage> GetAsync(this IHttpClient http, string url,
			CancellationToken cancellationToken) {
			return http.SendAsync(new HttpRequestMessage(HttpMethod.Get, url), cancellationToken);
		}

		/// <summary>
		/// Passes CancellationToken.None, so a request sent this way cannot be cancelled.
		/// </summary>
		public static Task<HttpResponseMessage> SendAsync(this IHttpClient http, HttpRequestMessage request) {
			return http.SendAsync(request, CancellationToken.None);
		}

		#endregion Public Methods
	}
}
