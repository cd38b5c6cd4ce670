using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FileSystem;

/// <summary>
/// The size of a whole folder, counted by the folder file counter with no time limit and no
/// cache carried over between calls.
/// </summary>
public class FileSystemCounter : IFileSystemCounter
{
    private const int CacheCapacity = 1000;

    private readonly IFolderFileCounter _folderFileCounter;

    public FileSystemCounter(IFolderFileCounter folderFileCounter)
    {
        _folderFileCounter = folderFileCounter ?? throw new ArgumentNullException(nameof(folderFileCounter));
    }

    public Task<DirStats> GetFolderSize(string path, CancellationToken cancellationTokens)
    {
        return _folderFileCounter.CalculateFolderSize(path, Timeout.InfiniteTimeSpan, cancellationTokens, new LRUCache<string, DirStats>(CacheCapacity));
    }
}
