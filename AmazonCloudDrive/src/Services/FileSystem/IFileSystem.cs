/*
 * Wraps local file-system access behind one interface: well-known paths, directory listing,
 * counting and enumeration, read and transfer streams, shortcuts, delete, move, rename, trash,
 * hiding, path checks, free space and drive details. Listing, counting and enumeration default to
 * searching all subdirectories, and Count and Enumerate skip hidden items unless excludeHidden is
 * false. Most changing calls report their outcome as a bool.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FileSystem;

public interface IFileSystem
{
    IReadOnlyCollection<string> RestrictedUserPaths { get; }
    string UserPath { get; }
    string DesktopPath { get; }
    void ViewInFileBrowser(string path);
    /// <summary>
    /// Reports an IO problem twice: as the bool result and as the out TransferError.
    /// </summary>
    bool HasIOError(string path, out TransferError error);
    /// <summary>
    /// searchPattern is marked CanBeNull, so null must be accepted here and in GetDirectories.
    /// </summary>
    string[] GetDirectoryNames(string path, [CanBeNull] string searchPattern = null, SearchOption searchOption = SearchOption.AllDirectories);
    string[] GetDirectories(string path, [CanBeNull] string searchPattern = null, SearchOption searchOption = SearchOption.AllDirectories);

    Stream OpenRead(string path);

    Stream UploadStream(string path);

    /// <summary>
    /// length is optional and may be null.
    /// </summary>
    Stream DownloadStream(string path, long? length = null);

    int Count(string path, SearchOption option = SearchOption.AllDirectories, bool files = true, bool folders = true,
        bool excludeHidden = true);

    /// <summary>
    /// Unlike Count, Enumerate also takes a searchPattern, which defaults to "*".
    /// </summary>
    IEnumerable<LocalFileSystemObject> Enumerate(string path, SearchOption option = SearchOption.AllDirectories,
        bool files = true, bool folders = true, bool excludeHidden = true, string searchPattern = "*");
    LocalFileSystemObject GetPath(string path);

    bool TryCreateShortcut(string shortcutName, string shortcutDescription, string shortcutArguments);

    void DeleteShortcut(string shortcutName);

    bool Delete(string path);

    bool Exists(string path);

    bool MoveToTrash(string path);

    bool Move(string fromPath, string toPath);
    bool Rename(string fromPath, string toPath);

    bool IsPathTooLong(string path);

    long GetAvailableFreeSpace(string path);

    bool HidePath(string path);

    string GetPathRoot(string path);

    DriveDetails GetDriveDetails(string drive);

    void ExpireDriveDetails(string drive);
}
