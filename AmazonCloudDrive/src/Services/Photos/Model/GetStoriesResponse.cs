/*
 * One page of stories: NextToken carries the continuation value, and TotalCount stays null when
 * the field is absent.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class GetStoriesResponse
    {
        [JsonProperty("stories")]
        public List<StoryResponse> Stories { get; set; }

        [JsonProperty("nextToken")]
        public string NextToken { get; set; }

        [JsonProperty("totalCount")]
        public long? TotalCount { get; set; }
    }
}
