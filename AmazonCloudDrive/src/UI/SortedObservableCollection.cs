using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Observable Collection that keeps the items sorted high-to-low or low-to-high
    /// using a binary search.
    /// </summary>
    /// <typeparam name="TItem">Type to save in the collection</typeparam>
    public sealed class SortedObservableCollection<TItem> : RangeObservableCollection<TItem>
    {
        private readonly IComparer<TItem> _comparer;

        /// <summary>
        /// Construct a sorted collection based on an IComparer
        /// </summary>
        /// <param name="comparer">Comparer to sort items in the collection</param>
        public SortedObservableCollection(IComparer<TItem> comparer)
        {
            if (comparer is null)
            {
                throw new ArgumentNullException("comparer", "[NullGuard] comparer is null.");
            }
            _comparer = comparer;
        }

        /// <summary>
        /// Add a new item to the collection
        /// </summary>
        /// <param name="item">Item to add to the collection</param>
        public void Add(TItem item)
        {
            // Uses == null rather than "is null" because TItem may be a value type.
            if (item == null)
            {
                throw new ArgumentNullException("item", "[NullGuard] item is null.");
            }

            // Is collection empty?
            if (Count == 0)
                Insert(0, item);
            else
            {
                // The insertion index comes from the comparer, so the list stays sorted only if
                // every insert goes through Add.
                Insert(FindBinaryInsertionIndex(item, 0, Count - 1), item);
            }
        }

        /// <summary>
        /// Clear contents and then add items to the collection.
        /// Not throreadsafe, even if underlying collection is thread safe
        /// the collection will be updated multiple times.
        /// </summary>
        /// <param name="list">List of items to add to the collection</param>
        public void ClearAndAddRange(IEnumerable<TItem> list)
        {
            if (list is null)
            {
                throw new ArgumentNullException("list", "[NullGuard] list is null.");
            }
            // Throws if a CollectionChanged handler is modifying the collection while the event is
            // being raised.
            CheckReentrancy();

            Clear();

            // Each item raises its own change notification. There is no single batched reset.
            foreach (var item in list)
                Add(item);
        }

        /// <summary>
        /// Find the exact index of a given item.
        /// </summary>
        /// <param name="item">Item to find index for</param>
        /// <returns>-1 if no exact item is found, actual index is item is in collection.</returns>
        public int IndexOf(TItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "[NullGuard] item is null.");
            }

            if (Count == 0)
                return -1;

            return IndexOf(item, 0, Count - 1);
        }

        /// <summary>
        /// Binary search index of item
        /// </summary>
        /// <param name="item">Item to find</param>
        /// <param name="low">Lower index range (inclusive) </param>
        /// <param name="high">High index range (inclusive)</param>
        /// <returns>-1 if element is not found, index of item otherwise</returns>
        private int IndexOf(TItem item, int low, int high)
        {
            if (high < low)
                return -1;

            var mid = (low + high) / 2;
            // Only the sign of the comparison result is used, so comparers returning any
            // magnitude are handled.
            int comparisonResult = _comparer.Compare(item, this[mid]);
            if (comparisonResult == 0)
                return mid;
            else if (comparisonResult > 0)
                return IndexOf(item, mid + 1, high);
            else // result < 0
                return IndexOf(item, low, mid - 1);
        }

        /// <summary>
        /// Binary search for insertion index
        /// </summary>
        /// <param name="item">Item to evaluate for insertion</param>
        /// <param name="lowIndex">Low range of insertion</param>
        /// <param name="highIndex">High range of insertion</param>
        /// <returns>Index where item should be inserted.</returns>
        private int FindBinaryInsertionIndex(TItem item, int lowIndex, int highIndex)
        {
            //If high==low our comparison would cause this to wrongly insert before or after.
            if (highIndex <= lowIndex)
            {
                // With one candidate left, an item that compares equal goes after it, so equal
                // items keep their insertion order.
                return _comparer.Compare(item, this[lowIndex]) < 0
                    ? lowIndex
                    : lowIndex + 1;
            }
            // Written this way rather than (low + high) / 2 so that large indices cannot overflow.
            var middle = lowIndex + (highIndex - lowIndex) / 2;
            var comparisonResult = _comparer.Compare(item, this[middle]);
            if (comparisonResult == 0)
                return middle + 1;
            // We know item([middle]) is less than item (because it is larger than first check)
            else if (comparisonResult > 0)
                return FindBinaryInsertionIndex(item, middle + 1, highIndex);
            // We know item([middle]) is greater than item (because it is less than first check)
            else // result < 0
                return FindBinaryInsertionIndex(item, lowIndex, middle - 1);
        }
    }
}
