/*
 * Base for Cloud Drive request models, exposing the fixed resource version "V2" as a JSON
 * property.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public abstract class CloudDriveRequest
    {
        [JsonProperty("resourceVersion")]
        public static string ResourceVersion => "V2";
    }
}
