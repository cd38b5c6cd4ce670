/*
 * Wraps a failed response in an exception that also implements the response interface, so code
 * handling either form reads the same fields. The constructor builds the message from the
 * response, then copies every response field onto the exception and keeps the response object as
 * well.
 */
using System;
using System.Net;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Thrown for a failed response. It carries the response fields itself, so the retry and error
    /// mapping rules can treat it like the response it came from.
    /// </summary>
    public class AmazonHttpResponseException : Exception, IBaseHttpResponse
    {
        /// <summary>
        /// The base constructor runs before this body, so ComposeMessage sees the response first
        /// and has to handle null on its own.
        /// </summary>
        public AmazonHttpResponseException(IBaseHttpResponse response, Exception innerException = null)
            : base(ComposeMessage(response), innerException)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response), "[NullGuard] response is null.");
            }
            Response = response;
            RequestMethod = response.RequestMethod;
            RequestUrl = response.RequestUrl;
            Error = response.Error;
            ErrorDetails = response.ErrorDetails;
            ErrorType = response.ErrorType;
            StatusCode = response.StatusCode;
            AmazonRequestId = response.AmazonRequestId;
            ETag = response.ETag;
        }

        public IBaseHttpResponse Response { get; }

        public string RequestMethod { get; set; }
        public string RequestUrl { get; set; }
        public string Error { get; set; }
        public string ErrorDetails { get; set; }
        public string ErrorType { get; set; }
        /// <summary>
        /// Same 2xx rule as the response: 204 gives true, while 404 and the local 700 give false.
        /// </summary>
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;
        public HttpStatusCode StatusCode { get; set; }
        public string AmazonRequestId { get; set; }
        public string ETag { get; set; }

        private static string ComposeMessage(IBaseHttpResponse response)
        {
            if (response == null)
            {
                return "No response.";
            }
            // The text is the status as a number, then ErrorType in parentheses, Error, method,
            // URL, request id and details; a null field leaves only its surrounding spaces.
            return $"{(int)response.StatusCode} ({response.ErrorType}) {response.Error} {response.RequestMethod} {response.RequestUrl} requestId={response.AmazonRequestId} {response.ErrorDetails}";
        }
    }
}
