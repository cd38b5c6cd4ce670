using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// The node and upload ids of a started multipart upload and the part size the service wants.
    /// </summary>
    public class InitiateMultipartUploadResponse : MultipartUploadResponse
    {
        [JsonProperty("partSize")]
        public long PartSize { get; set; }
    }
}
