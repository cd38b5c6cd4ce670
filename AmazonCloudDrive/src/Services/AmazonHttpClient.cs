/*
 * Sends HTTP requests through one message invoker that owns its handler, applying a per-call
 * timeout from a config object and an optional user agent header. A timeout comes back as a
 * response with status 708 instead of an exception, while cancellation by the caller still throws.
 */
using JetBrains.Annotations;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services
{
	public class AmazonHttpClient : IHttpClient, IHttpConfig, IDisposable
	{
		private readonly HttpMessageInvoker _http;
		private bool _disposed;

		public AmazonHttpClient(HttpMessageHandler handler)
		{
			// Passing true makes disposing the invoker also dispose the handler.
			_http = new HttpMessageInvoker(handler ?? throw new ArgumentNullException(nameof(handler)), true);
			Timeout = TimeSpan.FromSeconds(100);
		}

		public TimeSpan Timeout { get; set; }

		public ProductInfoHeaderValue UserAgent { get; set; }

		public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			return SendAsync(request, cancellationToken, this);
		}

		public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken, IHttpConfig config)
		{
			CheckDisposed();
			var token = cancellationToken;
			CancellationTokenSource sourceCts = null;
			// An infinite timeout skips the linked source, so only the caller's token applies.
			if (config.Timeout != System.Threading.Timeout.InfiniteTimeSpan)
			{
				sourceCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
				sourceCts.CancelAfter(config.Timeout);
				token = sourceCts.Token;
			}

			if (UserAgent != null)
			{
				// Each call adds another entry, so a resent request carries the value twice.
				request.Headers.UserAgent.Add(UserAgent);
			}

			try
			{
				HttpResponseMessage response = await _http.SendAsync(request, token).ConfigureAwait(false);
				HttpContent content = request.Content;

				content?.Dispose();

				return response;
			}
			catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
			{
				// The filter catches only cancellations the caller did not request, such as the
				// linked timeout.
				return new HttpResponseMessage((HttpStatusCode)708);
			}
			finally
			{
				sourceCts?.Dispose();
			}
		}

		private void CheckDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}

			_http?.Dispose();
			// Repeated calls return early, so the invoker is disposed once.
			_disposed = true;
		}
	}
}
