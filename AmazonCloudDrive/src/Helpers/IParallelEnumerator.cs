using System;
using System.Threading;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Base interface used by ParallelAsyncForEach to enumerate an IEnumerable in parallel.
    /// </summary>
    /// <typeparam name="TSource">Must be the same type as the IEnumerable returned from the Source that is passed to ParallelAsyncForEach </typeparam>
    public interface IParallelEnumerator<TSource> : IDisposable
    {
        /// <summary>
        /// An implementation should do whatever locking and synchronizing is appropriate and use the passed in index and running count
        /// to determine what the next item to return should be. The next item will not necessarily be in the same order as the original 
        /// IEnumerable. If this method ever returns false, no more calls to TryMoveNext will be made. Other than ParallelAsyncForEachBody 
        /// you won't see this method called, it's entirely used by class ParallelAsyncForEach in Amazon.CloudDrive.Utils.cs
        /// </summary>
        /// <param name="index">How many items have been enumerated so far</param>
        /// <param name="runningCount">How many tasks are currently running</param>
        /// <param name="value">The returned value of whatever the next item chosen is</param>
        /// <param name="cancellationToken">The enumeration operation's cancellationToken</param>
        /// <returns></returns>
        bool TryMoveNext(int index, int runningCount, [CanBeNull] out TSource value, CancellationToken cancellationToken);
    }
}
