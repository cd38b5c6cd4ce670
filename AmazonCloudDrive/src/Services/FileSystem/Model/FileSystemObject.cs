/*
 * Abstract base for file system entries: Path is the one stored location, from which ParentPath
 * and Name are recomputed through PathEx on every read, while subclasses supply the cloud-side
 * paths.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    [ExcludeFromCodeCoverage]
    public abstract class FileSystemObject : IFileSystemObject
    {
        public string Path { get; set; }

        public virtual string ParentPath => PathEx.GetParentPath(Path);

        public TargetType TargetType { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// Both dates default to the moment the object is created, until a caller sets them.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; } = DateTimeOffset.Now;

        public DateTimeOffset ModifiedDate { get; set; } = DateTimeOffset.Now;

        public virtual string Name => PathEx.GetFileName(Path);

        public abstract string GetCloudPath();

        public abstract string GetCloudParentPath();

        public override string ToString()
        {
            return $"{TargetType}: {Path} (modified: {ModifiedDate}, size: {Size})";
        }
    }
}
