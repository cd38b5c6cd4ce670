/*
 * Identifies the multipart upload whose state is read: the node id, the upload id sent as the
 * uploadId query parameter, and optional headers.
 */
using System.Collections.Specialized;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Reads the state of a multipart upload.
    /// </summary>
    public class GetMultipartUploadProgressRequest
    {
        public GetMultipartUploadProgressRequest(string nodeId, string uploadId)
        {
            NodeId = nodeId;
            UploadId = uploadId;
        }

        public string NodeId { get; set; }

        [QueryParameter("uploadId")]
        public string UploadId { get; set; }

        /// <summary>
        /// The constructor does not set this, so it stays null unless a caller assigns it.
        /// </summary>
        public NameValueCollection Headers { get; set; }
    }
}
