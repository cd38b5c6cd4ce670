namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Path Utility Interface.
    /// </summary>
    public interface IPathUtility
    {
        /// <summary>
        /// Makes a path relative.
        /// </summary>
        /// <param name="rootPath">Absolute path to the root.</param>
        /// <param name="path">Absolute path to lob off.</param>
        /// <param name="excludeLastSegmentFromRoot">Indicates that the last segment (foldername) of root path will be part of result.</param>
        /// <returns>Relative path.</returns>
        string MakeRelativePath(string rootPath, string path, bool excludeLastSegmentFromRoot = true);

        /// <summary>
        /// Returns a Relative path from the provided absolute path and a library root.
        /// Its segments are the cloud folders' names, not encoded (a space stays a space).
        /// </summary>
        /// <param name="rootPath"> </param>
        /// <param name="libraryPath">Either PhotoLibaryPath or VideoLibraryPath.</param>
        /// <param name="path">Absolute path.</param>
        /// <returns>MakeRelativePath from rootPath.</returns>
        string MakeRelativePathForPhotoLibrary(string rootPath, string libraryPath, string path);
    }
}
