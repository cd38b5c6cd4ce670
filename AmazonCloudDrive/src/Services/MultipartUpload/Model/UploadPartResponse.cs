/*
 * Answer to one sent part: its number and the md5 the service reports for it.
 */
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    public class UploadPartResponse : MultipartUploadResponse
    {
        [JsonProperty("partNumber")]
        public int PartNumber { get; set; }

        [JsonProperty("md5")]
        public string Md5 { get; set; }
    }
}
