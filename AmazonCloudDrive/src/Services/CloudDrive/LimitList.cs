using System.Collections;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Keeps the last MaximumCount items added, oldest first; adding to a full list drops the
    /// oldest.
    /// </summary>
    public class LimitList<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> _items = new LinkedList<T>();

        public LimitList(int maximumCount)
        {
            MaximumCount = maximumCount;
        }

        public int MaximumCount { get; }

        public int Count => _items.Count;

        public void Add(T item)
        {
            _items.AddLast(item);
            while (_items.Count > MaximumCount)
            {
                _items.RemoveFirst();
            }
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
