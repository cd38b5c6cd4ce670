// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the common part of every device-registration response.
using System.Net;
using Newtonsoft.Json;

namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaHttpResponse : IPandaHttpResponse
    {
        [JsonIgnore]
        public HttpStatusCode StatusCode { get; set; }

        [JsonIgnore]
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_type")]
        public string ErrorType { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDetails { get; set; }
    }
}
