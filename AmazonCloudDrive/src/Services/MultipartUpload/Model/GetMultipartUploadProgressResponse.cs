/*
 * Progress answer: Status stays a raw string and is turned into MultipartUploadStatus by
 * MultipartUploadStatusParser.TryParse.
 */
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    public class GetMultipartUploadProgressResponse : MultipartUploadResponse
    {
        /// <summary>
        /// A MultipartUploadStatus wire value.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Null when the answer has no uploadErrorDetails.
        /// </summary>
        [JsonProperty("uploadErrorDetails")]
        public UploadErrorDetails UploadErrorDetails { get; set; }
    }
}
