using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Amazon.CloudDrive.Helpers
{
    public static class LinqExtensions
    {
        /// <summary>
        /// A sequence of the one item, for the calls that take a list.
        /// </summary>
        public static IEnumerable<T> FromSingle<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// The items in consecutive batches of at most size items (the last may be shorter).
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            return source.Chunk(size);
        }

        /// <summary>
        /// Batches as Batch does, but the next batch is only handed out once delay has passed
        /// after the previous one was asked for; a cancellation ends the wait and throws.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> BatchWithDelay<T>(this IEnumerable<T> source, long size, TimeSpan delay, CancellationToken cancellationToken)
        {
            var first = true;
            foreach (var batch in source.Batch((int)Math.Min(size, int.MaxValue)))
            {
                if (!first)
                {
                    cancellationToken.WaitHandle.WaitOne(delay);
                }
                first = false;
                cancellationToken.ThrowIfCancellationRequested();
                yield return batch;
            }
        }
    }
}
