/*
 * Sums long values per key in a concurrent dictionary and, on a repeating scheduler timer started
 * by the constructor, hands each key's total to a callback and starts over. Record and Flush can
 * run on different threads; Flush swaps the dictionary out atomically, so new records go to a
 * fresh one while the old one is drained.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Threading;

namespace Amazon.CloudDrive.Diagnostics.Metrics
{
    /// <summary>
    /// Accumulates values, so they can flushed less frequently.
    /// </summary>
    public class Aggregator<T> : IAggregator<T>
    {
        private readonly IScheduler _scheduler;
        private ConcurrentDictionary<T, long> _aggregations;
        private Action<T, long> _flushCallback;

        public Aggregator(
            IScheduler scheduler,
            TimeSpan timerRefresh,
            Action<T, long> flushCallback)
        {
            _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));

            _aggregations = new ConcurrentDictionary<T, long>();
            _flushCallback = flushCallback ?? throw new ArgumentNullException(nameof(flushCallback));

            InitializeTimer(timerRefresh);
        }

        private void InitializeTimer(TimeSpan timerRefresh)
        {
            // Uses the recursive Schedule overload: each run flushes and then reschedules itself
            // for the same interval, so flushes repeat every timerRefresh.
            _scheduler.Schedule(timerRefresh, scheduler =>
            {
                Flush();
                scheduler(timerRefresh);
            });
        }

        public void Record(T name, long value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            // Adds into the existing total, so Record("a", 3) then Record("a", 4) before a flush
            // reaches the callback as ("a", 7).
            _aggregations.AddOrUpdate(name, value, (key, prevValue) => prevValue + value);
        }

        public void Flush()
        {
            var current = Interlocked.Exchange(ref _aggregations, new ConcurrentDictionary<T, long>());

            foreach (var item in current)
            {
                _flushCallback(item.Key, item.Value);
            }

            current.Clear();
            current = null;
        }
    }
}
