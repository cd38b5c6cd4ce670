using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Outcome of the pre-upload check: a node already in the cloud (nothing to upload), the node
    /// id to upload over, or the failed lookup response to handle.
    /// </summary>
    public class CloudNodeResult
    {
        public CloudNodeResult(Node cloudNode, bool overwrite, string nodeId, AmazonHttpResponse<Node> response = null)
        {
            CloudNode = cloudNode;
            Overwrite = overwrite;
            NodeId = nodeId;
            Response = response;
        }

        public Node CloudNode { get; }

        public bool Overwrite { get; }

        public string NodeId { get; }

        public AmazonHttpResponse<Node> Response { get; }
    }
}
