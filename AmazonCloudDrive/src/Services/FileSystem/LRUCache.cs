/*
 * A dictionary maps each key to its node in a linked list kept most recently used first, so
 * lookups, moves to the front and eviction of the tail are all constant time. Every member takes
 * the lock on the dictionary, so the two structures always change together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// Keeps at most capacity values; putting one more drops the least recently used. Get, TryGet
    /// and Put count as a use. Safe to use from several threads.
    /// </summary>
    public class LRUCache<K, V> : ICache<K, V>
    {
        private readonly int _capacity;
        /// <summary>
        /// Each key in the map has exactly one node in the list and each node's key is in the map;
        /// every method below keeps both sides in step.
        /// </summary>
        private readonly Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> _map = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
        private readonly LinkedList<KeyValuePair<K, V>> _order = new LinkedList<KeyValuePair<K, V>>();

        public LRUCache(int capacity)
        {
            _capacity = capacity;
        }

        public V this[K key]
        {
            get => Get(key);
            set => Put(key, value);
        }

        public V Get(K key)
        {
            // A missing key gives default(V), so for value types a stored default and a missing
            // key look alike; TryGet tells them apart.
            TryGet(key, out var value);
            return value;
        }

        public bool TryGet(K key, out V value)
        {
            lock (_map)
            {
                if (_map.TryGetValue(key, out var node))
                {
                    // The same node is relinked at the front, so the map entry pointing at it
                    // stays valid.
                    _order.Remove(node);
                    _order.AddFirst(node);
                    value = node.Value.Value;
                    return true;
                }
            }

            value = default;
            return false;
        }

        public void Put(K key, V value)
        {
            lock (_map)
            {
                // Replacing an existing key never evicts, because the count does not grow. Example
                // with capacity 2: Put A, Put B gives [B, A]; Get A gives [A, B]; Put C finds 2 >=
                // 2 and drops the tail B, leaving [C, A]. With capacity 0 the empty list skips
                // eviction, so one value is still kept.
                if (_map.TryGetValue(key, out var old))
                    _order.Remove(old);
                else if (_map.Count >= _capacity && _order.Last != null)
                {
                    _map.Remove(_order.Last.Value.Key);
                    _order.RemoveLast();
                }

                _map[key] = _order.AddFirst(new KeyValuePair<K, V>(key, value));
            }
        }

        public bool Remove(K key)
        {
            lock (_map)
            {
                if (!_map.TryGetValue(key, out var node))
                    return false;
                _order.Remove(node);
                return _map.Remove(key);
            }
        }

        public void Clear()
        {
            lock (_map)
            {
                _map.Clear();
                _order.Clear();
            }
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            lock (_map)
            {
                // The list is copied under the lock, so callers walk a snapshot, most recent
                // first, and enumerating does not count as a use.
                return _order.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
