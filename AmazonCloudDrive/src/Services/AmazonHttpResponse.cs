using System.Net;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// The outcome of one call to a service: the status and the request it answered, and on failure
    /// the error fields the service sent (or the local 7xx codes the client sets itself).
    /// </summary>
    public class AmazonHttpResponse : IBaseHttpResponse
    {
        [JsonIgnore]
        public string RequestMethod { get; set; }

        [JsonIgnore]
        public string RequestUrl { get; set; }

        [JsonIgnore]
        public string Error { get; set; }

        [JsonIgnore]
        public string ErrorDetails { get; set; }

        [JsonIgnore]
        public string ErrorType { get; set; }

        /// <summary>
        /// True for 2xx only; the local codes 700 and above count as failures.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        [JsonIgnore]
        public HttpStatusCode StatusCode { get; set; }

        [JsonIgnore]
        public string AmazonRequestId { get; set; }

        [JsonIgnore]
        public string ETag { get; set; }

        public override string ToString()
        {
            return $"{RequestMethod} {RequestUrl} -> {(int)StatusCode} {ErrorType} {Error}";
        }
    }
}
