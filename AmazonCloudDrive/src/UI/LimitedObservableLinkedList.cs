using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// A list that automatically dequeues from the stack when it reaches a max capacity.
    /// </summary>
    /// <typeparam name="T">Type of the list.</typeparam>
    public class LimitedObservableLinkedList<T> : ObservableLinkedList<T>
    {
        /// <summary>
        /// The maximum capcity of the list.
        /// </summary>
        private readonly int _maxCapacity;


        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedObservableLinkedList{T}" /> class containing elements copied from the specified collection.
        /// </summary>
        /// <param name="maxCapacity">Maximum size of the list.</param>
        /// <param name="items">Enumerable items to seed list.</param>
        public LimitedObservableLinkedList(int maxCapacity, [NotNull] IEnumerable<T> items) : this(maxCapacity)
        {
            // This runs after this(maxCapacity) has set the capacity, so seeding trims from the
            // front. Capacity 3 seeded with 1..5 leaves 3, 4, 5.
            AddRangeLast(items);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedObservableLinkedList{T}" /> class.
        /// </summary>
        /// <param name="maxCapacity">Maximum size for this collection.</param>
        public LimitedObservableLinkedList(int maxCapacity)
        {
            _maxCapacity = maxCapacity;
        }

        /// <summary>
        /// Adds an item to the beginning of the stored collection.
        /// </summary>
        /// <param name="item">Item added to collection.</param>
        /// <param name="suppressNotification">Stop event from firing.</param>
        public override void AddFirst([NotNull] T item, bool suppressNotification = false)
        {
            // Adding at the front evicts the back item, so the newest items survive. The eviction
            // raises its own Remove event even when suppressNotification is true.
            EnforceCapacityCheck(() => RemoveLast());
            base.AddFirst(item, suppressNotification);
        }

        /// <summary>
        /// Adds an item to the end of the stored collection.
        /// </summary>
        /// <param name="item">Item added to collection.</param>
        /// <param name="suppressNotification">Stop event from firing.</param>
        public override void AddLast([NotNull] T item, bool suppressNotification = false)
        {
            // Adding at the back evicts the front item, keeping the most recently appended ones.
            EnforceCapacityCheck(() => RemoveFirst());
            base.AddLast(item, suppressNotification);
        }

        /// <summary>
        /// Verifies the stored collection is not at capacity and invokes a delegate when so.
        /// </summary>
        /// <param name="onCapacityReached">A delegate invoked when the collection is at capacity.</param>
        private void EnforceCapacityCheck(Action onCapacityReached)
        {
            // The test is equality, so at most one item is evicted per add.
            if (List.Count == _maxCapacity)
            {
                onCapacityReached();
            }
        }
    }
}
