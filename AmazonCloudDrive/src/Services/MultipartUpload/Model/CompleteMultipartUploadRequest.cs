using System.Collections.Specialized;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// Asks the service to join the uploaded parts into the node's content.
    /// </summary>
    public class CompleteMultipartUploadRequest
    {
        public CompleteMultipartUploadRequest(string nodeId, string uploadId)
        {
            NodeId = nodeId;
            UploadId = uploadId;
        }

        public string NodeId { get; set; }

        [QueryParameter("uploadId")]
        public string UploadId { get; set; }

        public NameValueCollection Headers { get; set; }
    }
}
