using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The file is not uploaded; Node, when known, is the cloud node that already holds it.
    /// </summary>
    public class FileIgnoredException : Exception
    {
        public FileIgnoredException(string message) : base(message)
        {
        }

        public FileIgnoredException(string message, Node node) : base(message)
        {
            Node = node;
        }

        public Node Node { get; }
    }
}
