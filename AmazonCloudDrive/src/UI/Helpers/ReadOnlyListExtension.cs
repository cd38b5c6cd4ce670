using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class ReadOnlyListExtension
    {
        /// <summary>
        /// Searches a list assumed sorted ascending by keySelector. Out-of-range bounds are clamped
        /// into the list.
        /// </summary>
        public static int BinarySearch<T>(
            this IReadOnlyList<T> items,
            T searchItem,
            Func<T, long> keySelector,
            int lowerBound = 0,
            int? upperBound = null)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            if (searchItem == null) throw new ArgumentNullException(nameof(searchItem));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));

            // An empty list returns the complement of insert index 0, indicating "not found".
            if (items.Count == 0) return ~0;

            lowerBound = lowerBound < 0 ? 0 : lowerBound;
            lowerBound = lowerBound >= items.Count ? items.Count - 1 : lowerBound;

            if (upperBound != null)
            {
                upperBound = upperBound < 0 ? 0 : upperBound;
                upperBound = upperBound >= items.Count ? items.Count - 1 : upperBound;
            }

            var key = keySelector(searchItem);
            var lo = lowerBound;
            var hi = upperBound ?? items.Count - 1;

            while (lo <= hi)
            {
                // Note: midpoint calculation done this way to avoid value overflow
                var i = lo + (hi - lo >> 1);
                var midKey = keySelector(items[i]);
                if (key == midKey) return i;
                if (midKey < key)
                {
                    lo = i + 1;
                }
                else
                {
                    hi = i - 1;
                }
            }

            // Return a negative number to indicate that the search item was not found.
            // Use the 'Bitwise Complement' operator on the result to get the insert index.
            return ~lo;
        }
    }
}
