/*
 * Read-only view of a local file or folder: its path, parent path, timestamps, kind, size and
 * name, plus a method that gives its cloud-side path.
 */
using System;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    public interface IFileSystemObject
    {
        string Path { get; }
        string ParentPath { get; }
        DateTimeOffset CreatedDate { get; }
        DateTimeOffset ModifiedDate { get; }
        TargetType TargetType { get; }
        long Size { get; }
        string Name { get; }
        string GetCloudPath();
    }
}
