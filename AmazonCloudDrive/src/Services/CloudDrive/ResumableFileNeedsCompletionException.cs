using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// All bytes of a resumable upload arrived; the node still has to be completed.
    /// </summary>
    public class ResumableFileNeedsCompletionException : Exception
    {
        public ResumableFileNeedsCompletionException(Node node) : base($"Resumable upload of node {node?.NodeId} needs completion.")
        {
            Node = node;
        }

        public Node Node { get; }
    }
}
