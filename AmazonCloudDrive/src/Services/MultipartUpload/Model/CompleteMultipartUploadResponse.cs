using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    public class CompleteMultipartUploadResponse : MultipartUploadResponse
    {
        /// <summary>
        /// A MultipartUploadStatus wire value; joining may still be in progress (UPLOAD_COMPLETING).
        /// </summary>
        [JsonProperty("uploadStatus")]
        public string Status { get; set; }
    }
}
