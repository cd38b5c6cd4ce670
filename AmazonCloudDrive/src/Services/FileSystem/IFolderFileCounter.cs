/*
 * Computes directory statistics for a path within a timeout and cancellation, given a
 * caller-supplied LRU cache mapping paths to stats.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FileSystem;

public interface IFolderFileCounter
{
    Task<DirStats> CalculateFolderSize(string path, TimeSpan timeout, CancellationToken cancellationToken, LRUCache<string, DirStats> cache);
}
