using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The cloud node at the path is of another kind (a file where a folder is wanted, or the reverse).
    /// </summary>
    public class NodeKindException : Exception
    {
        public NodeKindException() : base("The cloud node is of another kind.")
        {
        }
    }
}
