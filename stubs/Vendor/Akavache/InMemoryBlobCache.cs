// Stand-in for the in-memory cache of the Akavache build the app was made with (not served here): objects by key, each until its expiry.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Akavache
{
    public class InMemoryBlobCache : IDisposable
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTimeOffset Expiry)> _entries = new ConcurrentDictionary<string, (object, DateTimeOffset)>();

        public Task InsertObject<T>(string key, T value, TimeSpan expiration)
        {
            _entries[key] = (value, DateTimeOffset.UtcNow + expiration);
            return Task.CompletedTask;
        }

        /// <summary>The object under the key, or default when it is absent or expired.</summary>
        public Task<T> TryGetObject<T>(string key)
        {
            return Task.FromResult(_entries.TryGetValue(key, out var entry) && IsLive(entry.Expiry) && entry.Value is T value ? value : default);
        }

        /// <summary>The first live object of type T that matches, or default.</summary>
        public Task<T> GetObject<T>(Func<T, bool> predicate)
        {
            return Task.FromResult(_entries.Values.Where(e => IsLive(e.Expiry)).Select(e => e.Value).OfType<T>().FirstOrDefault(predicate));
        }

        public Task InvalidateObjects(IEnumerable<string> keys)
        {
            foreach (var key in keys)
                _entries.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        public void Dispose() => _entries.Clear();

        private static bool IsLive(DateTimeOffset expiry) => expiry > DateTimeOffset.UtcNow;
    }
}
