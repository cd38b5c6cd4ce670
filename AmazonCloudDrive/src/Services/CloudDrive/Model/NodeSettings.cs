/*
 * Maps the JSON key hidden to Hidden, which is false when the key is absent.
 */
using Newtonsoft.Json;
using NullGuard;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class NodeSettings
    {
        [JsonProperty("hidden")]
        public bool Hidden { get; set; }
    }
}
