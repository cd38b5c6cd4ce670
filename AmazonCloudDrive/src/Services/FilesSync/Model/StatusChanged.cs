/*
 * Immutable notice that a path's sync status changed, flagging whether it is a directory; a null
 * path is rejected at construction.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync.Model;

public class StatusChanged
{
    public StatusChanged(string path, SyncStatus status, bool isDirectory)
    {
        if (path is null) throw new ArgumentNullException(nameof(path));

        Path = path;
        Status = status;
        IsDirectory = isDirectory;
    }

    public string Path { get; }

    public SyncStatus Status { get; }

    public bool IsDirectory { get; }
}
