using System.Collections.Specialized;
using System.Net.Http;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// One part of a multipart upload, sent by PUT to the part's own path.
    /// </summary>
    public class UploadPartRequest
    {
        [QueryParameter("uploadId")]
        public string UploadId { get; set; }

        public string NodeId { get; set; }

        public int PartNumber { get; set; }

        public long PartSize { get; set; }

        public NameValueCollection Headers { get; set; }

        public HttpContent Content { get; set; }
    }
}
