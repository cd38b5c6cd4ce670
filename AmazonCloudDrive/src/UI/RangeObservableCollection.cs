/*
 * An observable collection that can add many items with per-item change events suppressed, then
 * raise a single Reset. Sort and SortDescending reorder by a string key by clearing and refilling
 * through the same batched path, and Filter builds a new, independent collection from the matching
 * items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Amazon.CloudDrive.UI
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Set only during batched adds so OnCollectionChanged drops per-item events; per-item
        /// Count and indexer property notifications are still raised.
        /// </summary>
        private bool _supressNotification = false;

        public void AddRange(IEnumerable<T> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));

            // Throws if a collection-change handler is modifying the collection during
            // notification, before any items are added.
            CheckReentrancy();

            _supressNotification = true;
            foreach (var item in list)
            {
                Add(item);
            }
            _supressNotification = false;

            // One Reset tells bound views to re-read everything instead of handling one event per
            // added item.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ClearAndAddRange(IEnumerable<T> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));

            CheckReentrancy();

            _supressNotification = true;

            Clear();
            foreach (var item in list)
            {
                Add(item);
            }

            _supressNotification = false;

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_supressNotification)
                base.OnCollectionChanged(e);
        }

        public void Sort(Func<T, string> keySelector)
        {
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));

            // The ordering is copied into a list before Items is cleared, because OrderBy is lazy
            // over Items; clearing Items directly raises no event, and AddRange then raises one
            // Reset.
            List<T> sortedList = new List<T>(System.Linq.Enumerable.OrderBy(Items, keySelector));

            Items.Clear();
            AddRange(sortedList);
        }

        public void SortDescending(Func<T, string> keySelector)
        {
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));

            List<T> sortedList = new List<T>(System.Linq.Enumerable.OrderByDescending(Items, keySelector));
            Items.Clear();
            AddRange(sortedList);
        }

        /// <summary>
        /// Reads the underlying items directly; later changes to the source are not reflected in
        /// the returned collection.
        /// </summary>
        public static RangeObservableCollection<T> Filter(RangeObservableCollection<T> collection, Func<T, bool> predicate)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            var newCollection = new RangeObservableCollection<T>();
            newCollection.AddRange(System.Linq.Enumerable.Where(collection.Items, predicate));

            return newCollection;
        }
    }
}
