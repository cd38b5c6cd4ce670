/*
 * Holds one feature entry as raw strings read from the JSON "name" and "state" fields;
 * AccountFeature converts them.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    [ExcludeFromCodeCoverage]
    public class AccountFeatureResponse
    {
        [JsonProperty("name")]
        public string FeatureName { get; set; }

        [JsonProperty("state")]
        public string FeatureState { get; set; }
    }
}
