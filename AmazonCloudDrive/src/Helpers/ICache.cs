using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Interface for all caches.
    /// </summary>
    /// <typeparam name="K">The key.</typeparam>
    /// <typeparam name="V">The value.</typeparam>
    public interface ICache<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        /// <summary>
        /// Gets or sets the value with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to be obtained.</param>
        /// <returns>The or from.</returns>
        V this[K key] { get; set; }

        /// <summary>
        /// Returns value without exceptions.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value or null.</returns>
        V Get(K key);

        /// <summary>
        /// Gets a value for the given key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>Bool to indicate whether or not the cache holds a cached value for the given key.</returns>
        bool TryGet(K key, [CanBeNull]out V value);

        /// <summary>
        /// Puts the specified value in the cache for the given key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void Put(K key, V value);

        /// <summary>
        /// Removes a value from the cache for a given key.
        /// </summary>
        /// <param name="key">The key to remove from the cache.</param>
        /// <returns>Bool to indicate whether or not the cache held a cached value for the given key.</returns>
        bool Remove(K key);

        /// <summary>
        /// Clears all contents of the cache.
        /// </summary>
        void Clear();
    }
}
