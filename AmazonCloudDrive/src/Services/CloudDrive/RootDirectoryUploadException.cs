using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// An upload was asked for the root folder itself.
    /// </summary>
    public class RootDirectoryUploadException : Exception
    {
        public RootDirectoryUploadException() : base("The root folder cannot be uploaded.")
        {
        }
    }
}
