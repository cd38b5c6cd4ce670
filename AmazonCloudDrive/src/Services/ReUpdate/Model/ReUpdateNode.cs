/*
 * Holds one queued re-update entry. The JSON key id maps to NodeId and type maps to NodeKind,
 * alongside the content MD5 and the time of the request.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.ReUpdate.Model
{
    [ExcludeFromCodeCoverage]
    public class ReupdateNode
    {
        public ReupdateNode()
        {
        }

        [JsonProperty("id")]
        public string NodeId { get; set; }

        [JsonProperty("type")]
        public string NodeKind { get; set; }

        [JsonProperty("md5")]
        public string Md5 { get; set; }

        [JsonProperty("requestedTimestamp")]
        public DateTimeOffset RequestedTimestamp { get; set; }
    }
}
