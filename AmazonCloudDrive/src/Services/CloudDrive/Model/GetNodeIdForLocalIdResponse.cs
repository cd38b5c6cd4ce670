/*
 * Reads a node id from the JSON key id into NodeId; it stays null when that key is absent.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetNodeIdForLocalIdResponse
    {
        [JsonProperty("id")]
        public string NodeId { get; set; }
    }
}
