using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// Why a multipart upload failed.
    /// </summary>
    public class UploadErrorDetails
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
    }
}
