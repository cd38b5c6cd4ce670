/*
 * Models one folder for display: its path, last path segment as a name, a workspace icon, a
 * selection flag and an optional total size. The constructor fills name and icon from the path and
 * marks the folder selected. Size stays unset until GetDirectorySize is called, which may be slow
 * because it walks the whole tree. The static helpers resolve icons, look up special user folders
 * and check that a folder exists, without needing an instance.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using NullGuard;
using Splat;

namespace Amazon.CloudDrive.Helpers;

public class FolderInfo
{
    public bool Selected { get; set; }
    public NSImage Icon { get; set; }
    public string FolderName { get; set; }
    public string FolderPath { get; set; }
    
    /// <summary>
    /// Null until GetDirectorySize succeeds, and reset to null if it fails.
    /// </summary>
    public long? Size { get; set; }
    
    public FolderInfo([AllowNull] string path)
    {
        if (path == null) throw new ArgumentNullException(nameof(path));
        FolderPath = path;
        // Path.GetFileName returns the last segment, so a path with a trailing separator such as
        // "/Users/a/Docs/" yields an empty name.
        FolderName = Path.GetFileName(path);
        Selected = true;
        Icon = GetIcon(path);
        Selected = true;
    }

    public void GetDirectorySize()
    {
        try
        {
            // The filter is resolved from the Splat locator on each call, not cached.
            var filter = Locator.Current.GetService<IFileSystemFilter>();
            // Lists every file in all subdirectories up front, so one unreadable directory throws
            // and the whole sum falls to the catch below.
            var files = Directory.GetFiles(FolderPath, "*.*", SearchOption.AllDirectories);
            // Only the files' own Hidden attribute is checked, plus the filter. Example: files of
            // 100 and 50 bytes, where the 50-byte one is hidden, give Size = 100.
            Size = files.Select(e => new FileInfo(e))
                .Where(info => !filter.IsIgnored(info.FullName, info.Attributes, false) && !info.Attributes.IsFlagSet(FileAttributes.Hidden))
                .Sum(info => info.Length);
        }
        catch (Exception e)
        {
            App.Logger.Error(e, "Failed to get directory size: {0}", FolderPath);
            Size = null;
        }
    }

    public static NSImage GetIcon([AllowNull] string path)
    {
        if (path == null) throw new ArgumentNullException(nameof(path));
        
        var icon = NSWorkspace.SharedWorkspace.IconForFile(path);
        // Falls back to a generic folder icon looked up by type string when the path itself gives
        // no icon.
        return icon ?? NSWorkspace.SharedWorkspace.IconForFileType("kGenericFolderIcon")
               ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(NSImage)} {nameof(FolderInfo)}::{nameof(GetIcon)}({nameof(String)})' is null.");
    }

    /// <summary>
    /// Returns the first user-domain match. If the lookup finds nothing, only UserDirectory falls
    /// back to the home profile path; any other type returns "".
    /// </summary>
    public static string GetSpecialFolderPath(NSSearchPathDirectory folderType)
    {
        var path = "";
        string[]? searchResults = NSSearchPath.GetDirectories(folderType, NSSearchPathDomain.User, true);
        if (searchResults == null || searchResults.Length == 0)
        {
            if (folderType == NSSearchPathDirectory.UserDirectory)
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
        }
        else
        {
            path = searchResults[0];
        }
        return path ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(String)} {nameof(FolderInfo)}::{nameof(GetSpecialFolderPath)}({nameof(NSSearchPathDirectory)})' is null.");
    }

    /// <summary>
    /// A null path throws; an empty or nonexistent path returns false.
    /// </summary>
    public static bool IsFolderAvailable([AllowNull] string path)
    {
        if (path == null) throw new ArgumentNullException(nameof(path));
        if (!String.IsNullOrEmpty(path) && Directory.Exists(path))
        {
            return true;
        }

        return false;
    }
}
