using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DynamicData;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Represents a dynamic data collection with generated events notification when its content
    /// changes.
    /// </summary>
    /// <typeparam name="T">Specifies the type of elements in the linked list.</typeparam>
    public class ObservableLinkedList<T> : INotifyCollectionChanged, IEnumerable<T>, ICollection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableLinkedList{T}" /> class containing elements copied from the specified collection.
        /// </summary>
        /// <param name="items">Enumerable items to seed list.</param>
        public ObservableLinkedList([NotNull] IEnumerable<T> items)
        {
            // The items are copied, so later changes to the source do not affect this list. No
            // event is raised during construction.
            List = new LinkedList<T>(items);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableLinkedList{T}"/> class.
        /// </summary>
        public ObservableLinkedList()
        {
            List = new LinkedList<T>();
        }

        /// <summary>
        /// Gets or sets the generic collection which is basis for functionality of this observable collection.
        /// </summary>
        protected LinkedList<T> List { get; set; }

        /// <summary>
        /// Adds an item to the end of the stored collection.
        /// </summary>
        /// <param name="item">Item added to collection.</param>
        /// <param name="suppressNotification">Stop event from firing.</param>
        public virtual void AddLast([NotNull] T item, bool suppressNotification = false)
        {
            List.AddLast(item);

            if (!suppressNotification)
            {
                OnCollectionChanged();
            }
        }

        /// <summary>
        /// Adds a range of items to the end of the stored collection.
        /// </summary>
        /// <param name="items">Item added to collection.</param>
        public void AddRangeLast([NotNull] IEnumerable<T> items)
        {
            // Each item is added with notification suppressed, and a single Reset follows, even
            // for an empty range. AddLast is virtual, so subclass overrides still run for each
            // item.
            foreach (var item in items)
            {
                AddLast(item, true);
            }

            OnCollectionChanged();
        }

        /// <summary>
        /// Adds an item to the beginning of the stored collection.
        /// </summary>
        /// <param name="item">Item added to collection.</param>
        /// <param name="suppressNotification">Stop event from firing.</param>

        public virtual void AddFirst([NotNull] T item, bool suppressNotification = false)
        {
            List.AddFirst(item);
            if (!suppressNotification)
            {
                OnCollectionChanged();
            }
        }

        /// <summary>
        /// Adds a range of items to the beginning of the stored collection.
        /// </summary>
        /// <param name="items">Item added to collection.</param>
        public void AddRangeFirst(IEnumerable<T> items)
        {
            // Each item is pushed to the front, so the range ends up reversed. Adding 1, 2, 3
            // gives 3, 2, 1 ahead of the existing items.
            foreach (var item in items)
            {
                AddFirst(item, true);
            }

            OnCollectionChanged();
        }

        /// <summary>
        /// Removes the first item in the collection.
        /// </summary>
        /// <param name="suppressNotification">Stop event from firing.</param>
        public void RemoveFirst(bool suppressNotification = false)
        {
            // Removing from an empty list is a silent no-op with no event.
            if (!List.Any())
            {
                return;
            }

            var item = List.First();
            List.RemoveFirst();

            if (!suppressNotification)
            {
                // The removed item was at index 0.
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, 0);
            }
        }

        /// <summary>
        /// Removes the last item in the collection.
        /// </summary>
        /// <param name="suppressNotification">Stop event from firing.</param>
        public void RemoveLast(bool suppressNotification = false)
        {
            if (!List.Any())
            {
                return;
            }

            var item = List.Last();
            // The index is taken before removal, while it still names the last position.
            var index = List.Count - 1;
            List.RemoveLast();

            if (!suppressNotification)
            {
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
            }
        }

        /// <summary>
        /// Removes the item matching the supplied value.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        /// <param name="suppressNotification">Stop event from firing.</param>
        public void Remove([NotNull] T item, bool suppressNotification = false)
        {
            if (!List.Any())
            {
                return;
            }

            // The index comes from a snapshot taken before removal, so the event reports where the
            // item was. IndexOf and LinkedList.Remove both use default equality and act only on
            // the first match. Duplicates are removed one at a time.
            var existingItems = List.ToList();
            var index = existingItems.IndexOf(item);

            if (index == -1)
            {
                return;
            }

            List.Remove(item);

            if (!suppressNotification)
            {
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
            }
        }

        /// <summary>
        /// Removes a range of items based on their value.
        /// </summary>
        /// <param name="items">Items to remove.</param>
        public void RemoveRange([NotNull] IEnumerable<T> items)
        {
            // An empty list raises nothing. Otherwise one Reset is raised even if no item matched.
            if (!List.Any())
            {
                return;
            }

            foreach (var item in items)
            {
                Remove(item, true);
            }

            OnCollectionChanged();
        }

        /// <summary>
        /// Clears all items in the collection.
        /// </summary>
        public void Clear()
        {
            // Reset is raised even when the list was already empty.
            List.Clear();
            OnCollectionChanged();
        }

        /// <summary>
        /// Event raised when collection has changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Gets the first node of the collection.
        /// </summary>
        [CanBeNull]
        public LinkedListNode<T> First => List.First;

        /// <summary>
        /// Gets the last node of the collection.
        /// </summary>
        [CanBeNull]
        public LinkedListNode<T> Last => List.Last;

        /// <summary>
        /// Raises an event indicating the collection has been modified.
        /// </summary>
        protected void OnCollectionChanged()
        {
            // Reset tells listeners to re-read the whole collection. It is used for bulk changes
            // and for every add, because adds report no index.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Raises an event indicating the collection has been modified.
        /// </summary>
        /// <param name="ev">Relative event action.</param>
        /// <param name="changedItems">Items changed.</param>
        /// <param name="index">Location of the change within the collection.</param>
        protected void OnCollectionChanged(NotifyCollectionChangedAction ev, [AllowNull] object changedItems,  int index)
        {
            // Handlers run synchronously on the calling thread before the mutating method returns.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(ev, changedItems, index));
        }

        #region Collection Base

        [NotNull]
        public IEnumerator<T> GetEnumerator()
        {
            // Changing the list while it is being enumerated makes the enumerator throw
            // InvalidOperationException.
            return List.GetEnumerator();
        }

        [NotNull]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));

            ((ICollection) List).CopyTo(array, index);
        }

        public int Count => List.Count;

        public object SyncRoot => ((ICollection) List).SyncRoot;
        public bool IsSynchronized => ((ICollection) List).IsSynchronized;

        #endregion
    }
}
