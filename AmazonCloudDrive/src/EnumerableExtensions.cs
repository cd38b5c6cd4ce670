/*
 * Sequence helpers: one turns an NSEnumerator into a lazy typed sequence, the other runs an action
 * on each item of a sequence.
 */
using System;
using System.Collections.Generic;
using Foundation;

namespace Amazon.CloudDrive
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Iterator method: the null check runs on the first MoveNext, not at the call. Items not
        /// of type T come out as null via `as`, and a null from NextObject ends the sequence.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this NSEnumerator enumerator) where T : class
        {
            if (enumerator == null) throw new ArgumentNullException(nameof(enumerator));
            NSObject item;
            while ((item = enumerator.NextObject()) != null)
            {
                yield return item as T;
            }
        }

        /// <summary>
        /// Runs the action on each item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (action == null) throw new ArgumentNullException(nameof(action));

            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
