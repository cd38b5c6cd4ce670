using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// A change seen by a file system watcher on one path.
    /// </summary>
    public class FileSystemEvent : SyncEvent
    {
        public string FullPath { get; set; }

        public TargetType TargetType { get; set; }

        public override string ToString() => $"{ChangeType} {TargetType} \"{FullPath}\" (received from {EventSource})";
    }
}
