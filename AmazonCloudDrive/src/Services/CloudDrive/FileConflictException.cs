using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// A file of the same name is in the way at the destination.
    /// </summary>
    public class FileConflictException : Exception
    {
        public FileConflictException() : base("A file of the same name is in the way.")
        {
        }
    }
}
