/*
 * Holds the data classes that Newtonsoft.Json fills from an aggregation search response. An
 * AggregationResponse names a category and lists AggregationMatch entries. Each match holds a
 * value, how many items share it, a node id and optional SearchData. SearchData carries owner,
 * node, cluster, thing and location identifiers, plus a nested LocationInfo.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class AggregationResponse
    {
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("aggregations")]
        public List<AggregationMatch> Aggregations { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class AggregationMatch
    {
        /// <summary>
        /// Number of items grouped under Value in this category.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        /// <summary>
        /// The CLR name Data differs from the JSON key searchData. Serialization uses the
        /// attribute's key.
        /// </summary>
        [JsonProperty("searchData")]
        public SearchData Data { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class SearchData
    {
        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }
        [JsonProperty("clusterName")]
        public string ClusterName { get; set; }
        [JsonProperty("thingId")]
        public string ThingId { get; set; }
        [JsonProperty("locationId")]
        public string LocationId { get; set; }
        /// <summary>
        /// This key is written with a capital letter, unlike the camel-case keys around it.
        /// </summary>
        [JsonProperty("LocationInfo")]
        public LocationInfo LocationInfo { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class LocationInfo
    {
        [JsonProperty("country")]
        public string Country { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        /// <summary>
        /// Holds the country's three-letter ISO code, separate from the Country name.
        /// </summary>
        [JsonProperty("countryIso3Code")]
        public string CountryIso3Code { get; set; }
        [JsonProperty("stateCode")]
        public string StateCode { get; set; }
        [JsonProperty("state")]
        public string State { get; set; }
    }
}
