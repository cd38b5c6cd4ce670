/*
 * Maps a search reply: a page of nodes in data, a nextToken string, a total count, and
 * aggregations split into things, location, time and favorite lists of match strings with their
 * counts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    public sealed class SearchKeyResponse
    {
        [JsonProperty("data")]
        public List<Node> Data { get; set; }

        [JsonProperty("nextToken")]
        public string NextToken { get; set; }

        /// <summary>
        /// Count is an int, so it is 0 when its key is absent, while any list whose key is missing
        /// stays null rather than empty.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("aggregations")]
        public SearchKeyAggregations Aggregations { get; set; }
    }

    public sealed class SearchKeyAggregations
    {
        [JsonProperty("things")]
        public List<SearchKeyAggregationValue> Things { get; set; }

        [JsonProperty("location")]
        public List<SearchKeyAggregationValue> Location { get; set; }

        [JsonProperty("time")]
        public List<SearchKeyAggregationValue> Time { get; set; }

        [JsonProperty("favorite")]
        public List<SearchKeyAggregationValue> Favorite { get; set; }
    }

    public sealed class SearchKeyAggregationValue
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("match")]
        public string Match { get; set; }
    }
}
