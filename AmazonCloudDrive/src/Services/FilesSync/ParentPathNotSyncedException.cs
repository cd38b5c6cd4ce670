using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Thrown when a local path's parent folder has no synced cloud node to map to.
    /// </summary>
    public class ParentPathNotSyncedException : Exception
    {
        public ParentPathNotSyncedException(string parentPath)
            : base($"Parent path is not synced: {parentPath}")
        {
            ParentPath = parentPath;
        }

        public string ParentPath { get; }
    }
}
