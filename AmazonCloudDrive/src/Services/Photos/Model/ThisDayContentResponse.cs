/*
 * Wraps one photo collection with the paging numbers count, maxResults and offset; because they
 * are plain ints, a missing field reads as 0.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class ThisDayContentResponse
    {
        [JsonProperty("collection")]
        public PhotoCollectionResponse Collection { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("maxResults")]
        public int MaxResults { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }
    }
}
