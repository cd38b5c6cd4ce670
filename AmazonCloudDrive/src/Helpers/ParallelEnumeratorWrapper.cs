/*
 * Lets several threads pull items from one IEnumerator by running MoveNext and Current together
 * under a lock, so each item is handed to only one caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    public class ParallelEnumeratorWrapper<TSource> : IParallelEnumerator<TSource>, IDisposable
    {
        #region Fields

        private readonly object _sourceLock;
        private readonly IEnumerator<TSource> _source;

        #endregion

        #region Constructors

        public ParallelEnumeratorWrapper([NotNull] IEnumerable<TSource> source)
        {
            if (source == null) throw new ArgumentNullException("source");
            _sourceLock = new object();
            _source = source.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// A null item yields false just like the end of the sequence, and value is default
        /// whenever MoveNext fails.
        /// </summary>
        public bool TryMoveNext(int index, int runningCount, [CanBeNull] out TSource value,
            CancellationToken cancellationToken)
        {
            lock (_sourceLock)
            {
                var b = _source.MoveNext();
                value = b ? _source.Current : default(TSource);
                return b && value != null;
            }
        }

        public void Dispose()
        {
            _source?.Dispose();
        }
    }
}
