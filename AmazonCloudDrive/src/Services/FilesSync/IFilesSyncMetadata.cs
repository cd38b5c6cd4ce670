/*
 * Contract for per-path sync metadata: store it from a record or from explicit fields, read it,
 * check its stored file id against a path, and clear it.
 */
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFilesSyncMetadata
    {
        bool Set(FilesSyncRecord record);
        /// <summary>
        /// Node id and uuid may be passed as null.
        /// </summary>
        bool Set(string localPath, [CanBeNull] string nodeId, [CanBeNull] string uuid, TargetType targetType);
        FilesSyncRecordMetadata Get(string path);
        bool ValidateFileId(FilesSyncRecordMetadata metadata, string path);
        bool Clear(string path);
    }
}
