using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    /// <summary>
    /// One photo of a "this day" notification, kept with the notification in JSON.
    /// </summary>
    public class PhotoNodeMetadata
    {
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty("year")]
        public int Year { get; set; }

        /// <summary>
        /// Empty until the thumbnail has been downloaded.
        /// </summary>
        [JsonProperty("thumbnailPath")]
        public string ThumbnailPath { get; set; } = "";
    }
}
