/*
 * Binds downloadUrl to SourceUrl and manifestUrl to ManifestUrl; with Required.Always,
 * deserialization fails when either key is missing or null.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class Deployment
    {
        [JsonProperty(PropertyName = "downloadUrl", Required = Required.Always)]
        public string SourceUrl { get; set; }

        [JsonProperty(PropertyName = "manifestUrl", Required = Required.Always)]
        public string ManifestUrl { get; set; }
    }
}
