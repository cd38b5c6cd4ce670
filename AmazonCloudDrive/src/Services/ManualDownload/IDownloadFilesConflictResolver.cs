/*
 * Contract for name conflicts in manual downloads: resolving child name clashes against a
 * destination directory, picking a path when an existing file is met at move time given the
 * download's MD5, and clearing a cache.
 */
using System.Collections.Generic;
using System.Threading;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    public interface IDownloadFilesConflictResolver
    {
        void ResolveChildrenNameConflicts(List<Node> children, string destinationDirectory, CancellationToken cancellationToken);
        string ResolveConflictAtMoveTime(string existingFilePath, string downloadMd5, CancellationToken cancellationToken);
        void ClearCache();
    }
}
