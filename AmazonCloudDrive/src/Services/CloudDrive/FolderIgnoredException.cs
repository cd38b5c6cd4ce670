using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The folder is not created; Node is the folder that already exists.
    /// </summary>
    public class FolderIgnoredException : Exception
    {
        public FolderIgnoredException(string message, Node node) : base(message)
        {
            Node = node;
        }

        public Node Node { get; }
    }
}
