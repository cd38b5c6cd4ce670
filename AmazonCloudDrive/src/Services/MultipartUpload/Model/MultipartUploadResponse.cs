using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// Base of the multipart upload answers; on failure the service sends "message" and
    /// "errorCode", which the response reader copies into the error fields.
    /// </summary>
    public abstract class MultipartUploadResponse
    {
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("uploadId")]
        public string UploadId { get; set; }
    }
}
