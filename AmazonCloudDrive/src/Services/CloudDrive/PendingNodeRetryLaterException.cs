using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The node is still pending on the service; the upload is tried again later.
    /// </summary>
    public class PendingNodeRetryLaterException : Exception
    {
        public PendingNodeRetryLaterException(string nodeId) : base($"Node {nodeId} is pending, retry later.")
        {
            NodeId = nodeId;
        }

        public string NodeId { get; }
    }
}
