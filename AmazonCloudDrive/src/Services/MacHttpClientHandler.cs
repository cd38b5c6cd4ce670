/*
 * Wraps the base handler's SendAsync so that some transport failures come back as HTTP responses
 * instead of exceptions. A disposed NetworkStream becomes a 408 Request Timeout, and a disposed
 * CloudDriveHttpMessageHandler becomes status code 709. A WebException, thrown directly or as the
 * inner exception, becomes a response when it carries an HttpWebResponse that
 * TryToGetResponseMessage can convert; otherwise the original exception is rethrown.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;

namespace Amazon.CloudDrive.Services
{
   public class MacHttpClientHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            HttpResponseMessage responseMessage = null;

            try
            {
                // do the regular
                HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
                responseMessage = response;
            }
            catch (ObjectDisposedException ex) when (ex.ObjectName == typeof(System.Net.Sockets.NetworkStream).FullName)
            {
                responseMessage = new HttpResponseMessage(HttpStatusCode.RequestTimeout);
            }
            catch (ObjectDisposedException ex) when (ex.ObjectName == typeof(CloudDriveHttpMessageHandler).FullName)
            {
                responseMessage = new HttpResponseMessage((HttpStatusCode)709);
            }
            catch (Exception ex) when (ex.IsExceptionOfType<WebException>() || (ex.InnerException != null && ex.InnerException.IsExceptionOfType<WebException>()))
            {
                WebException wex = null;

                // The outer exception is checked first, so a top-level WebException is used ahead
                // of a nested one.
                if (ex.IsExceptionOfType<WebException>())
                {
                    wex = ex.TryUnwrapAs<WebException>();
                }
                else if (ex.InnerException != null && ex.InnerException.IsExceptionOfType<WebException>())
                {
                    wex = ex.InnerException.TryUnwrapAs<WebException>();
                }

                if (wex == null)
                {
                    // we should not be here, so rethrow
                    throw;
                }

                HttpWebResponse webResponse = wex.Response as HttpWebResponse;
                // Anything TryToGetResponseMessage cannot convert, including a missing
                // HttpWebResponse, falls through to the rethrow.
                if (webResponse != null && webResponse.TryToGetResponseMessage(request, out responseMessage))
                {
                    return responseMessage;
                }
                else
                {
                    // happens for ex. DNS errors, so rethrow to allow built in retry...
                    throw;
                }
            }

            // Reached on success or after either ObjectDisposedException mapping; rethrown
            // exceptions never get here.
            return responseMessage;
        }
    }
}
