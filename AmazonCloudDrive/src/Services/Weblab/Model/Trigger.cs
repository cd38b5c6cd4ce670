/*
 * Names an experiment, the treatment seen and its allocation version, serialized under JSON keys
 * that match the property names.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Weblab.Model
{
    [ExcludeFromCodeCoverage(Justification = "Model class. Required to call Weblab's API.")]
    public class Trigger
    {
        [JsonProperty("Weblab")]
        public string Weblab { get; set; }

        [JsonProperty("Treatment")]
        public string Treatment { get; set; }

        [JsonProperty("AllocationVersion")]
        public string AllocationVersion { get; set; }
    }
}
