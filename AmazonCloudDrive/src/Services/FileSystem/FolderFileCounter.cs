/*
 * Computes recursive size statistics for a folder tree on macOS. It walks the tree breadth-first,
 * one directory level at a time, then folds each folder's totals into its parent, starting from
 * the deepest paths. CalculateFolderSize wraps this synchronous walk in a one-shot timeout timer
 * that is linked to the caller's token. Every completed folder is stored in the supplied cache
 * along the way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Foundation;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class FolderFileCounter : IFolderFileCounter
    {
        private readonly IFileSystemFilter _fileFilter;

        public FolderFileCounter([NotNull] IFileSystemFilter fileFilter)
        {
            _fileFilter = fileFilter;
        }

        /// <summary>
        /// Runs the whole walk synchronously on the calling thread and wraps the result in an
        /// already completed task. A timeout or caller cancellation therefore surfaces as an
        /// OperationCanceledException thrown from this call, not as a faulted task.
        /// </summary>
        public Task<DirStats> CalculateFolderSize([NotNull] string path, TimeSpan timeout, CancellationToken cancellationToken, [NotNull] LRUCache<string, DirStats> cache)
        {
            using var internalTokenSource = new CancellationTokenSource();
            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, internalTokenSource.Token);
            // Created with an infinite due time, so the timer stays dormant and the timeout clock
            // only begins when StartTimer is first called.
            var cancelTimer = new Timer(CancelToken, internalTokenSource, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            var started = false;
            using (cancelTimer)
            {
                return Task.FromResult(InnerCalculateFolderSize(path, StartTimer, cache, linkedTokenSource.Token));
                // Called for every non-junk child, but the flag lets only the first call arm the
                // timer. Time spent before any entry is found is never counted, and an empty
                // folder never starts the timeout at all.
                void StartTimer()
                {
                    if (started)
                    {
                        return;
                    }

                    started = true;
                    cancelTimer.Change(timeout, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// The first phase discovers directories through a queue, and the second phase aggregates
        /// them. allFolders is a case-insensitive sorted set, so every path sorts before the paths
        /// that extend it.
        /// </summary>
        private DirStats InnerCalculateFolderSize(string path, Action startTimer, LRUCache<string, DirStats> cache, CancellationToken cancellationToken)
        {
            var allFolders = new SortedSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var statsDict = new ConcurrentDictionary<string, DirStats>();
            var queue = new Queue<string>();

            // Registers a stats entry for a directory. Unreadable directories are recorded but not
            // queued, so they appear in the results with no contents.
            void ProcessDirectory(string pathname)
            {
                var isReadable = NSFileManager.DefaultManager.IsReadableFile(pathname);
                var isApp = pathname.EndsWith(".app");
                var dirStats = new DirStats(pathname, isReadable, isApp);
                statsDict.TryAdd(pathname, dirStats);
                allFolders.Add(pathname);

                if (isReadable)
                {
                    queue.Enqueue(pathname);
                }
            }

            ProcessDirectory(path);

            while (queue.Count > 0)
            {
                var parent = queue.Dequeue();
                var parentStats = statsDict[parent];
                // WalkFast lists only direct children, so deeper levels are reached by enqueuing
                // each subdirectory found here.
                foreach (var c in WalkFast(parent))
                {
                    if (_fileFilter.IsPhotosLibraryJunk(c.Path, allowEdits: false))
                    {
                        continue;
                    }
                    startTimer();
                    // Checked on every entry, so a timeout or a caller cancellation aborts the
                    // walk even in the middle of a directory.
                    cancellationToken.ThrowIfCancellationRequested();
                    var childPath = c.Path;
                    if (c.IsDirectory())
                    {
                        ProcessDirectory(childPath);
                    }
                    else
                    {
                        // A file is counted only in its immediate parent here; ancestors receive
                        // its totals in the aggregation pass below.
                        parentStats.AddItem(c.FileSize(), childPath);
                    }
                }
            }

            // A child path extends its parent's path, so it sorts after the parent, and reversing
            // the set visits every child before its parent. For example, with {/A, /A/B}, /A/B is
            // cached and added to /A first, and /A is then cached with /A/B's totals included.
            foreach (var current in allFolders.Reverse())
            {
                var currentStats = statsDict[current];
                cache.Put(current, currentStats.Complete());
                var parentPath = currentStats.FolderPath.GetParentPath();
                if (parentPath != null && statsDict.TryGetValue(parentPath, out var parentStats))
                {
                    // The result of AddChild is written back into the dictionary, so the parent's
                    // later visit reads the combined totals.
                    statsDict[parentPath] = parentStats.AddChild(currentStats);
                }
            }

            return statsDict[path].Complete();
        }

        /// <summary>
        /// Timer callback. The timer can fire after the using blocks have disposed the source,
        /// which is why ObjectDisposedException is swallowed here.
        /// </summary>
        private static void CancelToken(object state)
        {
            var cancellationTokenSource = (CancellationTokenSource)state;
            try
            {
                cancellationTokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private IEnumerable<NSUrl> WalkFast(string path)
        {
            // Prefetches the directory flag and the file size for each URL and does not descend
            // into subdirectories. HandleError returns false, which tells the enumerator to stop
            // on an error, so an unreadable entry ends the listing of that directory.
            var enumerator = NSFileManager.DefaultManager.GetEnumerator(NSUrl.FromFilename(path), new[] { NSUrl.IsDirectoryKey, NSUrl.FileSizeKey }, NSDirectoryEnumerationOptions.SkipsSubdirectoryDescendants, HandleError);
            using (enumerator)
            {
                var urlsCollection = enumerator.AsEnumerable<NSUrl>();
                foreach (var url in urlsCollection)
                {
                    yield return url;
                }
            }

            static bool HandleError(NSUrl url, NSError error)
            {
                return false;
            }
        }
    }
}
