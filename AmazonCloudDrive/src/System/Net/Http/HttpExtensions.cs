/*
 * Converts raw HTTP traffic into AmazonHttpResponse objects and back into exceptions. Responses
 * are read into these objects through the TryReadAsAmazonResponseAsync overloads, which depend on
 * TryReadAsStringAsync and TryReadAsJsonObjectAsync, and ReturnOrThrowExceptionOnFailure then
 * turns failures into AmazonHttpResponseException. Exceptions raised while sending or parsing are
 * folded into the same response shape by the ToAmazonResponseException overloads, so callers see
 * one result type for both server errors and local failures. The readers dispose the
 * HttpResponseMessage they are given, so the message must not be used after the call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace System.Net.Http
{
    /// <summary>
    /// Extension methods placed in System.Net.Http so they are visible wherever that namespace is
    /// imported, without an extra using directive.
    /// </summary>
    public static class HttpExtensions
    {
        /// <summary>
        /// Returns true only when the stream is seekable and its Length could be copied into
        /// ContentLength; a non-seekable stream leaves the header untouched.
        /// </summary>
        public static bool TrySetContentLength(this HttpContentHeaders headers, Stream stream)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers", "[NullGuard] headers is null.");
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream", "[NullGuard] stream is null.");
            }
            // Any exception from reading Length or setting the header is swallowed, and the method
            // reports false so the caller can fall back to sending without a known length.
            try
            {
                bool canSeek = stream.CanSeek;
                if (canSeek)
                {
                    headers.ContentLength = stream.Length;
                }

                return canSeek;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns null when the header is absent, because TryGetValues leaves its out value null
        /// in that case.
        /// </summary>
        [CanBeNull]
        public static string GetValue(this HttpHeaders headers, string name)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers", "[NullGuard] headers is null.");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name", "[NullGuard] name is null.");
            }
            headers.TryGetValues(name, out var enumerable);
            // Multiple values for one header are joined with commas, so two values "a" and "b"
            // become "a,b".
            return enumerable switch
            {
                null => null,
                _ => string.Join(",", enumerable)
            };
        }

        /// <summary>
        /// generate general error on request failure
        /// </summary>
        public static AmazonHttpResponse ToAmazonResponseException(this Exception exc, string amznRequestId = null)
        {
            if (exc == null)
            {
                throw new ArgumentNullException("exc", "[NullGuard] exc is null.");
            }
            var obj = new AmazonHttpResponse
            {
                StatusCode = (HttpStatusCode)700, // custom status code, 700
                Error = exc.Message,
                ErrorType = "exception",
                ErrorDetails = exc.ToString(),
                AmazonRequestId = amznRequestId
            };
            return obj ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.AmazonHttpResponse System.Net.Http.HttpExtensions::ToAmazonResponseException(System.Exception,System.String)' is null.");
        }

        /// <summary>
        /// generate general error on request failure
        /// </summary>
        public static AmazonHttpResponse<TResult> ToAmazonResponseException<TResult>(this Exception exc, string amznRequestId = null, string content = null) where TResult : class, new()
        {
            if (exc == null)
            {
                throw new ArgumentNullException("exc", "[NullGuard] exc is null.");
            }
            var obj = new AmazonHttpResponse<TResult>
            {
                StatusCode = (HttpStatusCode)700, // custom status code, 700
                Error = exc.Message,
                ErrorType = "exception",
                ErrorDetails = exc + (content != null ? "\n--- content for exception ---\n" + content : ""),
                AmazonRequestId = amznRequestId
            };
            return obj ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult> System.Net.Http.HttpExtensions::ToAmazonResponseException(System.Exception,System.String,System.String)' is null.");
        }

        /// <summary>
        /// generate general error on request failure
        /// </summary>
        public static AmazonHttpResponse<TResult> ToAmazonResponseException<TResult>(this WebException exc, string amznRequestId = null) where TResult : class, new()
        {
            if (exc == null)
            {
                throw new ArgumentNullException("exc", "[NullGuard] exc is null.");
            }
            var amazonException = new AmazonHttpResponse<TResult>();
            // Connection failures and timeouts carry no response, so errorResponse is null and the
            // null-conditional reads leave RequestUrl and RequestMethod null.
            var errorResponse = exc.Response as HttpWebResponse;

            amazonException.RequestUrl = errorResponse?.ResponseUri?.ToString();
            amazonException.RequestMethod = errorResponse?.Method;

            amazonException.StatusCode = errorResponse != null ? errorResponse.StatusCode : (HttpStatusCode)700; // custom status code, 700
            amazonException.Error = exc.Message;
            // ErrorType is the WebExceptionStatus name, for example "Timeout" or "ProtocolError".
            amazonException.ErrorType = exc.Status.ToString();
            amazonException.ErrorDetails = exc.ToString();
            amazonException.AmazonRequestId = amznRequestId;

            return amazonException ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult> System.Net.Http.HttpExtensions::ToAmazonResponseException(System.Net.WebException,System.String)' is null.");
        }

        /// <summary>
        /// Rebuilds an HttpResponseMessage from an HttpWebResponse so HttpWebRequest results can go
        /// through the same HttpResponseMessage readers; returns true when a message object was
        /// created.
        /// </summary>
        public static bool TryToGetResponseMessage(this HttpWebResponse webResponse, HttpRequestMessage request, [CanBeNull] out HttpResponseMessage response)
        {
            if (webResponse == null)
            {
                throw new ArgumentNullException("webResponse", "[NullGuard] webResponse is null.");
            }
            if (request == null)
            {
                throw new ArgumentNullException("request", "[NullGuard] request is null.");
            }
            response = null;

            try
            {
                response = new HttpResponseMessage(webResponse.StatusCode);
                // A placeholder StringContent gives the loop below somewhere to put content
                // headers, which HttpResponseMessage.Headers rejects, before the real body stream
                // is attached.
                response.Content = new StringContent("{}");
                response.RequestMessage = request;

                WebHeaderCollection headers = webResponse.Headers;

                for (int i = 0; i < headers.Count; i++)
                {
                    string key = headers.GetKey(i);
                    // Content-Length is skipped here and set from the typed ContentLength property
                    // below.
                    if (string.Compare(key, "Content-Length", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        string[] values = headers.GetValues(i);
                        // TryAddWithoutValidation returns false for content-only headers such as
                        // Content-Type, and those are then added to the content headers instead.
                        if (!response.Headers.TryAddWithoutValidation(key, values))
                        {
                            response.Content.Headers.TryAddWithoutValidation(key, values);
                        }
                    }
                }

                // HttpWebResponse reports -1 when the length is unknown, so the header is only set
                // for a real length of zero or more.
                if (webResponse.ContentLength >= 0)
                {
                    response.Content.Headers.ContentLength = webResponse.ContentLength;
                }

                response.Version = webResponse.ProtocolVersion;
                response.ReasonPhrase = webResponse.StatusDescription;
                var placeHolderContent = response.Content;
                // The placeholder is swapped for the live response stream, and its collected
                // headers are copied onto the new content because the new StreamContent starts
                // without them.
                response.Content = new StreamContent(webResponse.GetResponseStream());

                foreach (var header in placeHolderContent.Headers)
                {
                    response.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            catch (Exception e)
            {
                // Failures are logged rather than rethrown, and the caller learns of them through
                // the return value and the out parameter.
                Amazon.CloudDrive.App.Logger.Error(e, "could not construct response for {0}", webResponse.ResponseUri);
            }
            return response != null;
        }


        /// <summary>
        /// generate exception if response was not successful
        /// </summary>
        public static AmazonHttpResponseException ToException(this IBaseHttpResponse response, Exception innerException = null)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response", "[NullGuard] response is null.");
            }
            return new AmazonHttpResponseException(response, innerException) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.AmazonHttpResponseException System.Net.Http.HttpExtensions::ToException(Amazon.CloudDrive.Services.IBaseHttpResponse,System.Exception)' is null.");
        }

        /// <summary>
        /// generate exception if response was not successful, otherwise return the response (to enable chaining)
        /// </summary>
        public static T ReturnOrThrowExceptionOnFailure<T>(this T response) where T : IBaseHttpResponse
        {
            if (response == null)
            {
                throw new ArgumentNullException("response", "[NullGuard] response is null.");
            }
            if (response.IsSuccessStatusCode)
            {
                T obj = response;
                return obj == null ? throw new InvalidOperationException("[NullGuard] Return value of method 'T System.Net.Http.HttpExtensions::ReturnOrThrowExceptionOnFailure(T)' is null.") : obj;
            }
            throw ToException(response);
        }

        /// <summary>
        /// Task form of the check above, so a pending request can be awaited and checked in one
        /// expression.
        /// </summary>
        public static async Task<T> ReturnOrThrowExceptionOnFailure<T>(this Task<T> responseTask) where T : IBaseHttpResponse
        {
            if (responseTask == null)
            {
                throw new ArgumentNullException("responseTask", "[NullGuard] responseTask is null.");
            }
            // ConfigureAwait(false) resumes the continuation on a pool thread instead of the
            // caller's synchronization context.
            T response = await responseTask.ConfigureAwait(continueOnCapturedContext: false);
            if (response.IsSuccessStatusCode)
            {
                T obj = response;
                return obj == null ? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<T> System.Net.Http.HttpExtensions::ReturnOrThrowExceptionOnFailure(System.Threading.Tasks.Task`1<T>)' is null.") : obj;
            }
            throw ToException(response);
        }

        /// <summary>
        /// Builds a result from the status line and headers only, never reading the body, and
        /// disposes the message before returning.
        /// </summary>
        public static AmazonHttpResponse ToShallowAmazonResponse(this HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response", "[NullGuard] response is null.");
            }
            string amznRequestId;
            using (response)
            {
                amznRequestId = null;
                if (response != null)
                {
                    // The request id header is read first, so the catch below can still attach it
                    // to the failure result.
                    amznRequestId = GetValue(response.Headers, "x-amzn-RequestId");
                }
                try
                {
                    var obj = new AmazonHttpResponse();
                    obj.RequestUrl = response?.RequestMessage?.RequestUri?.ToString();
                    obj.RequestMethod = response?.RequestMessage?.Method?.ToString();
                    obj.StatusCode = response.StatusCode;
                    obj.ETag = response.Headers?.ETag?.ToString();
                    obj.AmazonRequestId = amznRequestId;
                    return obj;
                }
                catch (Exception exc)
                {
                    // Any failure while copying fields becomes a status 700 result carrying the
                    // request id instead of an exception.
                    Amazon.CloudDrive.App.Logger.Error(exc, "Failed to deserialize object.");
                    return exc.ToAmazonResponseException(amznRequestId);
                }
            }
        }

        /// <summary>
        /// Reads a response that carries no typed payload and disposes the message when done.
        /// </summary>
        public static async Task<AmazonHttpResponse> TryReadAsAmazonResponseAsync([NotNull] this HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response", "[NullGuard] response is null.");
            }
            using (response)
            {
                string amznRequestId = null;
                amznRequestId = GetValue(response.Headers, "x-amzn-RequestId");
                if (response.Content == null)
                {
                    var noContentResponse = new AmazonHttpResponse();
                    noContentResponse.RequestUrl = response?.RequestMessage?.RequestUri?.ToString();
                    noContentResponse.RequestMethod = response?.RequestMessage?.Method?.ToString();
                    // A success status with no content counts as a service error, so the result is
                    // not mistaken for success; an error status is kept as it is.
                    noContentResponse.StatusCode = response.IsSuccessStatusCode ? ErrorCode.InvalidServiceResponse : response.StatusCode;
                    noContentResponse.Error = "Server returned no content.";
                    noContentResponse.ErrorType = "unknown";
                    noContentResponse.ErrorDetails = null;
                    noContentResponse.AmazonRequestId = amznRequestId;
                    return noContentResponse ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse> System.Net.Http.HttpExtensions::TryReadAsAmazonResponseAsync(System.Net.Http.HttpResponseMessage)' is null.");
                }
                try
                {
                    var obj = new AmazonHttpResponse();
                    obj.RequestUrl = response?.RequestMessage?.RequestUri?.ToString();
                    obj.RequestMethod = response?.RequestMessage?.Method?.ToString();
                    obj.StatusCode = response.StatusCode;
                    obj.ETag = response.Headers?.ETag?.ToString();
                    obj.AmazonRequestId = amznRequestId;
                    AmazonHttpResponse amazonHttpResponse = obj;
                    // The body is read only for 400 Bad Request, where it holds the server's
                    // explanation; other statuses keep ErrorDetails unset.
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        amazonHttpResponse.ErrorDetails = await response.Content.TryReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                    }
                    return amazonHttpResponse;
                }
                catch (Exception exc)
                {
                    Amazon.CloudDrive.App.Logger.Error(exc, "Failed to deserialize object.");
                    return exc.ToAmazonResponseException(amznRequestId);
                }
            }
        }

        /// <summary>
        /// Reads a JSON response into TResult and fills Error and ErrorType from the body when the
        /// status is not a success. The steps are read the body as text, parse it as a JSON object,
        /// convert it, then classify the error. The message is disposed on every return path.
        /// </summary>
        public static async Task<AmazonHttpResponse<TResult>> TryReadAsAmazonResponseAsync<TResult>([NotNull] this HttpResponseMessage response) where TResult : class, new()
        {
            if (response == null)
            {
                throw new ArgumentNullException("response", "[NullGuard] response is null.");
            }
            using (response)
            {
                string amznRequestId = null;
                amznRequestId = GetValue(response.Headers, "x-amzn-RequestId");
                if (response.Content == null)
                {
                    var noContentResponse = new AmazonHttpResponse<TResult>();
                    noContentResponse.RequestUrl = response?.RequestMessage?.RequestUri?.ToString();
                    noContentResponse.RequestMethod = response?.RequestMessage?.Method?.ToString();
                    noContentResponse.StatusCode = response.IsSuccessStatusCode ? ErrorCode.InvalidServiceResponse : response.StatusCode;
                    noContentResponse.Error = "Server returned no content.";
                    noContentResponse.ErrorType = "unknown";
                    noContentResponse.ErrorDetails = null;
                    noContentResponse.AmazonRequestId = amznRequestId;
                    return noContentResponse ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult>> System.Net.Http.HttpExtensions::TryReadAsAmazonResponseAsync(System.Net.Http.HttpResponseMessage)' is null.");
                }
                // The body is read both as text, kept for ErrorDetails, and as a parsed object;
                // either read failing yields an empty string or null, not an exception.
                string contentString = await response.Content.TryReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                var json = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(continueOnCapturedContext: false);
                // A null object covers an empty body and a body that is not a JSON object, such as
                // a bare array; a success status here becomes InvalidServiceResponseContent, so
                // malformed content is never reported as success.
                if (json == null)
                {
                    var obj = new AmazonHttpResponse<TResult>();
                    obj.RequestUrl = response?.RequestMessage?.RequestUri?.ToString();
                    obj.RequestMethod = response?.RequestMessage?.Method?.ToString();
                    obj.StatusCode = response.IsSuccessStatusCode ? ErrorCode.InvalidServiceResponseContent : response.StatusCode;
                    obj.Error = "Unknown error occured";
                    obj.ErrorType = "unknown";
                    obj.ErrorDetails = contentString;
                    obj.AmazonRequestId = amznRequestId;
                    return obj;
                }
                try
                {
                    // Conversion happens inside the try, so a body whose shape does not match
                    // TResult falls to the catch, which keeps the raw content.
                    TResult data = json.ToObject<TResult>();
                    HttpStatusCode statusCode = response.StatusCode;
                    var obj = new AmazonHttpResponse<TResult>();
                    obj.RequestUrl = response?.RequestMessage?.RequestUri?.ToString();
                    obj.RequestMethod = response?.RequestMessage?.Method?.ToString();
                    obj.StatusCode = statusCode;
                    obj.ETag = response.Headers?.ETag?.ToString();
                    obj.AmazonRequestId = amznRequestId;
                    obj.Data = data;
                    AmazonHttpResponse<TResult> amazonHttpResponse = obj;
                    if (!response.IsSuccessStatusCode)
                    {
                        // The conflict node check comes first, so a payload type that is both a
                        // conflict node and a Node takes this branch.
                        Amazon.CloudDrive.Services.CloudDrive.Model.IUploadConflictNode conflictNode = data as Amazon.CloudDrive.Services.CloudDrive.Model.IUploadConflictNode;
                        if (conflictNode != null)
                        {
                            amazonHttpResponse.Error = conflictNode.Message;
                            // Without a server error code the status picks the type: 409 gives
                            // "client-side", 503 gives "server-side", and a non-success below 400
                            // such as 304 gives "unknown".
                            amazonHttpResponse.ErrorType = conflictNode.ErrorCode ?? (statusCode < HttpStatusCode.InternalServerError ? (statusCode >= HttpStatusCode.BadRequest ? "client-side" : "unknown") : "server-side");
                        }
                        else
                        {
                            if (data is Amazon.CloudDrive.Services.CloudDrive.Model.Node)
                            {
                                // Node payloads read "message" and "code" from the raw JSON,
                                // because those fields need not be present on the typed object.
                                JToken messageToken = json["message"];
                                string message = ((messageToken != null) ? messageToken.Value<string>() : null);
                                JToken codeToken = json["code"];
                                string code = ((codeToken != null) ? codeToken.Value<string>() : null);
                                amazonHttpResponse.Error = message;
                                amazonHttpResponse.ErrorType = code ?? ((statusCode >= HttpStatusCode.InternalServerError) ? "server-side" : ((statusCode >= HttpStatusCode.BadRequest) ? "client-side" : "unknown"));
                            }
                            else if (data is Amazon.CloudDrive.Services.MultipartUpload.Model.MultipartUploadResponse)
                            {
                                // Multipart upload errors use "errorCode" instead of "code" and
                                // have no status-based fallback, so ErrorType stays null when the
                                // field is missing.
                                JToken messageToken = json["message"];
                                string message = ((messageToken != null) ? messageToken.Value<string>() : null);
                                JToken errorCodeToken = json["errorCode"];
                                string errorCode = ((errorCodeToken != null) ? errorCodeToken.Value<string>() : null);
                                amazonHttpResponse.Error = message;
                                amazonHttpResponse.ErrorType = errorCode;
                            }
                        }
                        // Every non-success response keeps the raw body in ErrorDetails, including
                        // payload types that match none of the branches above.
                        amazonHttpResponse.ErrorDetails = contentString;
                    }
                    return amazonHttpResponse;
                }
                catch (Exception exc)
                {
                    Amazon.CloudDrive.App.Logger.Error(exc, "Failed to deserialize object.");
                    // Passing contentString appends the body to the error details, so the failing
                    // payload can be examined.
                    return exc.ToAmazonResponseException<TResult>(amznRequestId, contentString);
                }
            }
        }

        /// <summary>
        /// read content as JSON object, log error and return NULL on failure
        /// </summary>
        [ItemCanBeNull]
        public static async Task<JObject> TryReadAsJsonObjectAsync(this HttpContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content", "[NullGuard] content is null.");
            }
            string contentString = await content.TryReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (string.IsNullOrEmpty(contentString))
            {
                return null;
            }
            try
            {
                return JObject.Parse(contentString);
            }
            catch (Exception ex) when (ex is JsonReaderException || ex is OverflowException)
            {
                Log.Fatal(ex.Message);
                return null;
            }
            catch (Exception exc)
            {
                Log.Fatal(exc, "Failed to parse JSON.");
                return null;
            }
        }

        /// <summary>
        /// read request content as string, log error and return empty string on failure
        /// </summary>
        public static async Task<string> TryReadAsStringAsync(this HttpContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content", "[NullGuard] content is null.");
            }
            try
            {
                return await content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception exc)
            {
                Log.Fatal(exc, "Failed to read content as string.");
                return "";
            }
        }

        /// <summary>
        /// True only when ErrorType exactly matches one of the listed codes; the comparison is
        /// case-sensitive and a null ErrorType gives false.
        /// </summary>
        public static bool IsErrorTypeOverquota<T>(this AmazonHttpResponse<T> amazonHttpResponse) where T : class
        {
            if (amazonHttpResponse == null)
            {
                throw new ArgumentNullException("amazonHttpResponse", "[NullGuard] amazonHttpResponse is null.");
            }
            string errorType = amazonHttpResponse.ErrorType;
            // Both the upper-case underscore and the Pascal-case forms are listed, so either
            // spelling of the same code is recognised, and "ForbiddenAccess" is also counted as
            // over quota.
            if (errorType == "NO_ACTIVE_SUBSCRIPTION_FOUND" || errorType == "INSUFFICIENT_STORAGE" || errorType == "InsufficientStorage" || errorType == "NoActiveSubscriptionFound" || errorType == "ForbiddenAccess")
            {
                return true;
            }
            return false;
        }
    }
}
