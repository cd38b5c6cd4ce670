using System.Collections.Specialized;
using System.Net.Http;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// Starts a multipart upload: POST for a new node, PUT (with NodeId) for a new version of an
    /// existing one. The attributed properties go in the query.
    /// </summary>
    public class InitiateMultipartUploadRequest
    {
        public string NodeId { get; set; }

        public HttpMethod Method { get; set; } = HttpMethod.Post;

        public NameValueCollection Headers { get; set; }

        [QueryParameter("name")]
        public string Name { get; set; }

        [QueryParameter("parentNodeId")]
        public string ParentNodeId { get; set; }

        [QueryParameter("fileSize")]
        public long? FileSize { get; set; }

        [QueryParameter("contentDate")]
        public string ContentDate { get; set; }

        [QueryParameter("conflictResolution")]
        public string ConflictResolution { get; set; }
    }
}
