/*
 * Keeps a property listing's data as one raw JObject, so keys are read dynamically rather than
 * bound to fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class ListPropertiesResponse
    {
        public ListPropertiesResponse()
        {
        }

        [JsonProperty("data")]
        public virtual JObject Data { get; set; }
    }
}
