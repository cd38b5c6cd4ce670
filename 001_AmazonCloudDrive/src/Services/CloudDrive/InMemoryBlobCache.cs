using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// The node service's short-lived cache: objects by key, each kept until its time runs out or
    /// it is invalidated.
    /// </summary>
    public sealed class InMemoryBlobCache : IDisposable
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTimeOffset Expires)> _entries =
            new ConcurrentDictionary<string, (object Value, DateTimeOffset Expires)>();

        public Task InsertObject<T>(string key, T value, TimeSpan timeOut)
        {
            _entries[key] = (value, DateTimeOffset.Now + timeOut);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The live object stored under key, or default when absent or expired.
        /// </summary>
        public Task<T> TryGetObject<T>(string key)
        {
            if (key != null && _entries.TryGetValue(key, out var entry) && entry.Value is T value)
            {
                if (entry.Expires > DateTimeOffset.Now)
                {
                    return Task.FromResult(value);
                }
                _entries.TryRemove(key, out _);
            }
            return Task.FromResult(default(T));
        }

        /// <summary>
        /// The first live object of type T that matches, or default.
        /// </summary>
        public Task<T> GetObject<T>(Func<T, bool> predicate)
        {
            var now = DateTimeOffset.Now;
            var match = _entries.Values
                .Where(e => e.Expires > now && e.Value is T)
                .Select(e => (T)e.Value)
                .FirstOrDefault(predicate);
            return Task.FromResult(match);
        }

        public Task InvalidateObjects(IEnumerable<string> keys)
        {
            foreach (var key in keys)
            {
                _entries.TryRemove(key, out _);
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _entries.Clear();
        }
    }
}
