/*
 * Gives the REST service classes a shared pipeline. A request is created with its properties
 * copied in, optionally given a JSON body, sent through the injected client, and the answer is
 * read into a typed AmazonHttpResponse. The service owns the client and disposes it when it is
 * disposed itself, and Instrument wraps any call to log how long it took.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Base of the REST clients: builds tagged requests with JSON bodies, sends them through the
    /// service client and reads the answers into AmazonHttpResponse objects.
    /// </summary>
    public abstract class BaseService : IDisposable
    {
        /// <summary>
        /// Set on the first Dispose, so later calls return at once and the client is disposed only
        /// once.
        /// </summary>
        private bool _disposed;

        protected BaseService(IHttpClient client)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client), "[NullGuard] client is null.");
        }

        protected IHttpClient Client { get; }

        public static HttpRequestMessage CreateRequest(HttpMethod method, string url, AmazonHttpRequestProperties properties = null)
        {
            // Without properties a new default object is copied, so every request goes through
            // CopyTo.
            var request = new HttpRequestMessage(method, url);
            (properties ?? new AmazonHttpRequestProperties()).CopyTo(request.Properties);
            return request;
        }

        protected HttpContent AddJsonObjectContent(object requestObj, JsonSerializerSettings settings = null)
        {
            // With no settings the serializer's defaults apply; the body is always sent as UTF-8
            // application/json.
            var json = settings == null
                ? JsonConvert.SerializeObject(requestObj)
                : JsonConvert.SerializeObject(requestObj, settings);
            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// With ignoreNullValues, properties that are null are left out of the JSON.
        /// </summary>
        protected HttpContent AddJsonObjectContent(object requestObj, bool ignoreNullValues)
        {
            // False passes null settings, which selects the default serialization of the other
            // overload.
            return AddJsonObjectContent(requestObj, ignoreNullValues
                ? new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }
                : null);
        }

        protected async Task<AmazonHttpResponse<TResult>> AmazonHttpCall<TResult>(HttpMethod method, string url,
            AmazonHttpRequestProperties properties = null, CancellationToken cancellationToken = default)
            where TResult : class, new()
        {
            // The token only reaches SendAsync; reading the answer is not given a token.
            var request = CreateRequest(method, url, properties);
            var response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<TResult>().ConfigureAwait(false);
        }

        protected async Task<AmazonHttpResponse<TResult>> AmazonHttpCall<TResult, TRequest>(HttpMethod method, string url,
            AmazonHttpRequestProperties properties = null, TRequest requestObj = default, CancellationToken cancellationToken = default)
            where TResult : class, new()
        {
            var request = CreateRequest(method, url, properties);
            // A null request object sends no body; for a value-type TRequest the default is never
            // null, so a body is always serialized.
            if (requestObj != null)
            {
                request.Content = AddJsonObjectContent(requestObj);
            }
            var response = await Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<TResult>().ConfigureAwait(false);
        }

        /// <summary>
        /// Awaits the call and logs how long it took.
        /// </summary>
        protected async Task<T> Instrument<T>(Task<T> call, DateTimeOffset startTimestamp)
        {
            try
            {
                return await call.ConfigureAwait(false);
            }
            finally
            {
                // Runs in finally, so the duration is logged even when the call throws. It is
                // measured from the caller's timestamp, not from entry into this method.
                Log.Verbose("Call took {Duration}", DateTimeOffset.Now - startTimestamp);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a call with true disposes the client; a call with false releases nothing.
                Client.Dispose();
            }
        }
    }
}
