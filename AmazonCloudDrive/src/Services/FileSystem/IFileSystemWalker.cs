/*
 * Walks a directory tree while skipping ignored paths, either into a BlockingCollection whose size
 * capacity may bound, or as one awaited sequence; both take an optional cancellation token.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.FileSystem;

public interface IFileSystemWalker
{
    BlockingCollection<WalkedFileSystemObject> WalkAsync(string path, string[] ignoredPaths = null, int? capacity = null, CancellationToken cancellationToken = default);
    Task<IEnumerable<WalkedFileSystemObject>> Walk(string path, string[] ignoredPaths = null, CancellationToken cancellationToken = default);
}
