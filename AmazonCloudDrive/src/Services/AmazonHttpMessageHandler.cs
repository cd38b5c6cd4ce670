using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Serilog;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// The handler at the end of every service chain. When CLOUDDRIVE_LOCAL_SERVER is set, each
    /// request to https://HOST/PATH goes to $CLOUDDRIVE_LOCAL_SERVER/HOST/PATH instead; without it
    /// requests go out unchanged.
    /// </summary>
    public class AmazonHttpMessageHandler : HttpClientHandler
    {
        public const string LocalServerVariable = "CLOUDDRIVE_LOCAL_SERVER";

        private readonly IUriRedactor _uriRedactor;

        public AmazonHttpMessageHandler(IUriRedactor uriRedactor)
        {
            _uriRedactor = uriRedactor ?? throw new ArgumentNullException(nameof(uriRedactor), "[NullGuard] uriRedactor is null.");
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            request.RequestUri = ToLocalServer(request.RequestUri, Environment.GetEnvironmentVariable(LocalServerVariable));
            Log.Verbose("{Method} {Uri}", request.Method, _uriRedactor.RedactUri(request.RequestUri));
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// scheme://HOST[:port]/PATH?QUERY becomes LOCALSERVER/HOST/PATH?QUERY; a blank local server,
        /// a relative URI or one already on the local server is returned unchanged.
        /// </summary>
        public static Uri ToLocalServer(Uri uri, string localServer)
        {
            if (string.IsNullOrWhiteSpace(localServer) || uri == null || !uri.IsAbsoluteUri)
            {
                return uri;
            }
            var local = new Uri(localServer.TrimEnd('/') + "/");
            if (uri.Host == local.Host && uri.Port == local.Port)
            {
                return uri;
            }
            return new Uri(local, uri.Host + uri.PathAndQuery);
        }
    }
}
