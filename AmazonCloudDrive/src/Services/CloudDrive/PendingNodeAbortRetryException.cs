using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The node stayed pending longer than allowed; retrying is given up.
    /// </summary>
    public class PendingNodeAbortRetryException : Exception
    {
        public PendingNodeAbortRetryException(string nodeId, TimeSpan pendingFor)
            : base($"Node {nodeId} stayed pending for {pendingFor}, giving up.")
        {
            NodeId = nodeId;
            PendingFor = pendingFor;
        }

        public string NodeId { get; }

        public TimeSpan PendingFor { get; }
    }
}
