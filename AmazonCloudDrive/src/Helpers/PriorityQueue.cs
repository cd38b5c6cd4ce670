using System;
using System.Collections;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Items come out smallest first by the comparer; equal items keep their enqueue order.
    /// Peek on an empty queue gives default, Dequeue throws. Not thread-safe: callers lock.
    /// </summary>
    public class PriorityQueue<T> : IPriorityQueue<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly IComparer<T> _comparer;

        public PriorityQueue(IComparer<T> comparer)
        {
            _comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        public int Count => _items.Count;

        public void Enqueue(T item)
        {
            int index = _items.Count;
            while (index > 0 && _comparer.Compare(_items[index - 1], item) > 0)
            {
                index--;
            }
            _items.Insert(index, item);
        }

        public T Dequeue()
        {
            if (!TryDequeue(out T item)) throw new InvalidOperationException("The queue is empty.");
            return item;
        }

        public bool TryDequeue(out T item)
        {
            item = Peek();
            if (_items.Count == 0) return false;
            _items.RemoveAt(0);
            return true;
        }

        public T Peek() => _items.Count > 0 ? _items[0] : default;

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
