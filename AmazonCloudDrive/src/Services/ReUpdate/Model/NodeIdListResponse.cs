/*
 * Holds one page of nodes queued for re-update: ReupdateNode entries, a nextToken for the
 * following page, and a count.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.ReUpdate.Model
{
    [ExcludeFromCodeCoverage]
    public class NodeIdListResponse
    {
        public NodeIdListResponse()
        {
        }

        [JsonProperty("data")]
        public virtual List<ReupdateNode> Data { get; set; }

        [JsonProperty("nextToken")]
        public string NextToken { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
