/*
 * Holds one page of children: a count, typed Node entries and a token for the next page.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class ListChildrenResponse
    {
        public ListChildrenResponse()
        {
        }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("data")]
        public virtual List<Node> Data { get; set; }

        /// <summary>
        /// Passed back to fetch the following page; its absence is how a last page would show.
        /// </summary>
        [JsonProperty("nextToken")]
        public string NextToken { get; set; }
    }
}
