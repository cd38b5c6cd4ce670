using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The file changed while it was sent; Node is what the service stored.
    /// </summary>
    public class SizeChangedDuringUploadException : Exception
    {
        public SizeChangedDuringUploadException(Node node) : base($"Size changed during upload of node {node?.NodeId}.")
        {
            Node = node;
        }

        public Node Node { get; }
    }
}
