/*
 * Identifies the multipart upload to cancel by node id and upload id; only UploadId carries a
 * QueryParameter attribute, sent as uploadId.
 */
using System.Collections.Specialized;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// Cancels a multipart upload and drops its parts.
    /// </summary>
    public class AbortMultipartUploadRequest
    {
        public AbortMultipartUploadRequest(string nodeId, string uploadId)
        {
            NodeId = nodeId;
            UploadId = uploadId;
        }

        public string NodeId { get; set; }

        [QueryParameter("uploadId")]
        public string UploadId { get; set; }

        /// <summary>
        /// Left null by the constructor unless a caller adds headers.
        /// </summary>
        public NameValueCollection Headers { get; set; }
    }
}
