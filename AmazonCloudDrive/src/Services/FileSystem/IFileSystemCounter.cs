/*
 * Asynchronously computes directory statistics for a path, given a cancellation token.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FileSystem;

public interface IFileSystemCounter
{
    Task<DirStats> GetFolderSize(string path, CancellationToken cancellationTokens);
}
