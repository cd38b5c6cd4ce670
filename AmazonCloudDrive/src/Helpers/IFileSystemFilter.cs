using System.IO;
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Each check comes in overloads for a path, a LocalFileSystemObject, and a path plus known
    /// attributes.
    /// </summary>
    public interface IFileSystemFilter
    {
        /// <summary>
        /// Determines whether this path is ignored or not.
        /// </summary>
        bool IsIgnored(string path, bool allowEdits = false);

        /// <summary>
        /// Determines whether this file is ignored or not.
        /// </summary>
        bool IsIgnored(LocalFileSystemObject i, bool allowEdits = false);

        /// <summary>
        /// Determines whether this file is ignored or not without having to query the file attributes again.
        /// </summary>
        bool IsIgnored(string path, FileAttributes attributes, bool allowEdits = false);

        /// <summary>
        /// Determines whether this path is hidden or not.
        /// </summary>
        bool IsHidden(string path, bool ignoreCustomerSettings = false);

        /// <summary>
        /// Determines whether this file is hidden or not.
        /// </summary>
        bool IsHidden(LocalFileSystemObject i, bool ignoreCustomerSettings = false);

        /// <summary>
        /// Determines whether this file is hidden or not without having to query the file attributes again.
        /// </summary>
        bool IsHidden(string path, FileAttributes attributes, bool ignoreCustomerSettings = false);

        /// <summary>
        /// Determines if this file is junk or not.
        /// </summary>
        bool IsJunkFile(string path);

        /// <summary>
        /// Determines if the folder at this path is empty or not, ignoring hidden files.
        /// </summary>
        bool IsFolderEmpty(string path);

        /// <summary>
        /// Determines whether this file is temporary or not.
        /// </summary>
        bool IsTemporaryFile(string path);

        /// <summary>
        /// Determines whether this file is Photos library junk or not.
        /// </summary>
        bool IsPhotosLibraryJunk(string path, bool allowEdits);
    }
}
