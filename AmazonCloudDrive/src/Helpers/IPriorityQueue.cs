/*
 * Declares a priority queue: enqueue, dequeue, try-dequeue, peek, count and enumeration of its
 * items.
 */
using System.Collections.Generic;

namespace Amazon.CloudDrive.Helpers
{
    public interface IPriorityQueue<T> : IEnumerable<T>
    {
        void Enqueue(T item);
        T Dequeue();
        bool TryDequeue(out T item);
        T Peek();
        int Count { get; }
    }
}
