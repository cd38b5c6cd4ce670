/*
 * Coordinates thumbnail work in two throttled stages for subclasses that hold thumbnails of type
 * T. Path requests are debounced and handed in batches to the injected generator. Finished
 * thumbnails are counted so that one batch-ready event is published per throttle window instead of
 * one per thumbnail. Subclasses fill the shared dictionary, FIFO key queue and empty thumbnail
 * through the abstract methods, under _cacheLock. Debounce state is guarded by _debounceLock and
 * batch state by _batchLock, because both timers fire their callbacks on thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Thumbnails
{
    public abstract class BaseThumbnailProvider<T> : IDisposable where T : class
    {
        /// <summary>
        /// Because this is a set, a path requested several times before the debounce fires is
        /// generated only once.
        /// </summary>
        private readonly HashSet<string> _pendingRequests = new HashSet<string>();
        private Timer _debounceTimer;
        private readonly int _debounceDelayMs;
        private readonly object _debounceLock = new object();
        private const int MAX_BATCH_GENERATION = 30;

        protected readonly int _maxItemsInCache;
        protected readonly Dictionary<string, T> _thumbnailCache = new Dictionary<string, T>();
        /// <summary>
        /// Records cache keys in insertion order; RemoveOldestCacheItem dequeues from it to evict
        /// the entry added first.
        /// </summary>
        protected readonly Queue<string> _thumbnailCacheOrder = new Queue<string>();
        protected readonly object _cacheLock = new object();

        /// <summary>
        /// Counts thumbnails finished since the last flush; it is read and written only under
        /// _batchLock.
        /// </summary>
        private int _pendingBatchCount;
        private Timer _batchTimer;
        private readonly object _batchLock = new object();
        private readonly int _batchTimeoutMs;

        protected CompositeDisposable _scope;
        private readonly IEventService _eventService;
        private readonly IThumbnailGenerator<T> _thumbnailGenerator;

        protected T _emptyThumbnail;

        protected abstract void CreateEmptyThumbnail();
        protected abstract void AddThumbnailToCache(string path, T thumbnail);

        /// <summary>
        /// The three limits are copied into readonly fields here, so this instance keeps the values
        /// it was constructed with.
        /// </summary>
        protected BaseThumbnailProvider(IEventService eventService, IAppSettings appSettings, IThumbnailGenerator<T> thumbnailGenerator)
        {
            _batchTimeoutMs = appSettings.ThumbnailsRedrawThrottleMs;
            _maxItemsInCache = appSettings.MaxThumbnailsInCache;
            _debounceDelayMs = appSettings.ThumbnailsGenerationDebounceMs;
            _eventService = eventService;
            _thumbnailGenerator = thumbnailGenerator;

            _scope = new CompositeDisposable();
        }

        /// <summary>
        /// Will add thumbnail to queue for generation. Thumbnail generation process will run when new element is added to _thumbnailGenerationQueue.
        /// </summary>
        /// <param name="path">Thumbnail identifier</param>
        protected void RequestThumbnailGeneration(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            lock (_debounceLock)
            {
                // Add to pending requests
                _pendingRequests.Add(path);

                // Reset debounce timer
                _debounceTimer?.Dispose();
                // Replacing the one-shot timer on every call delays generation until
                // _debounceDelayMs passes with no new request. For example, with a 300 ms delay
                // and requests at 0, 100 and 250 ms, the callback fires at 550 ms with all three
                // paths.
                _debounceTimer = new Timer(OnDebounceTimerElapsed, null, _debounceDelayMs, Timeout.Infinite);
            }
        }

        private void OnDebounceTimerElapsed(object state)
        {
            List<string> pathsToProcess;

            lock (_debounceLock)
            {
                // Returns early when a callback runs with nothing pending, for instance after an
                // earlier firing already drained the set.
                if (_pendingRequests.Count == 0)
                {
                    return;
                }

                pathsToProcess = new List<string>(_pendingRequests);
                if (pathsToProcess.Count > MAX_BATCH_GENERATION)
                {
                    // Keeps the last 30 paths in the set's enumeration order. For example, 45
                    // pending paths pass 30 to the generator, and the other 15 are dropped when
                    // the set is cleared below.
                    pathsToProcess = pathsToProcess.GetRange(pathsToProcess.Count - MAX_BATCH_GENERATION, MAX_BATCH_GENERATION);
                }

                _pendingRequests.Clear();

                _debounceTimer?.Dispose();
                _debounceTimer = null;
            }

            // The generator is called after the lock is released, so new requests can queue and
            // restart the debounce while this batch starts.
            foreach (var path in pathsToProcess)
            {
                _thumbnailGenerator.GenerateThumbnailAsync(path);
            }
        }

        /// <summary>
        /// Dequeue throws InvalidOperationException on an empty queue, so call this only while the
        /// order queue has entries; it takes no lock of its own.
        /// </summary>
        protected void RemoveOldestCacheItem()
        {
            // First-in-first-out strategy for caching implementation
            var oldestKey = _thumbnailCacheOrder.Dequeue();
            _thumbnailCache.Remove(oldestKey);
        }

        /// <summary>
        /// Increments the pending batch count and starts the batch timer if not running (throttling).
        /// When the timer elapses, the batch timer event gets raised and the view model and memory hits triggers a UI refresh.
        /// </summary>
        protected void OnThumbnailReady()
        {
            lock (_batchLock)
            {
                _pendingBatchCount++;
                // Only the first completion in a window starts the one-shot timer, and later ones
                // just raise the count; 12 completions inside one window produce a single event.
                if (_batchTimer == null)
                {
                    StartBatchTimer();
                }
            }
        }

        private void StartBatchTimer()
        {
            _batchTimer = new Timer(OnBatchTimerElapsed, null, _batchTimeoutMs, Timeout.Infinite);
        }

        private void OnBatchTimerElapsed(object state)
        {
            lock (_batchLock)
            {
                if (_pendingBatchCount > 0)
                {
                    FlushBatch();
                }
            }
        }

        private void FlushBatch()
        {
            // Runs under _batchLock taken by OnBatchTimerElapsed; nulling the timer lets the next
            // OnThumbnailReady open a fresh window.
            _batchTimer?.Dispose();
            _batchTimer = null;
            _pendingBatchCount = 0;
            _eventService.Publish(new ThumbnailBatchReadyEvent());
        }

        public void Dispose()
        {
            _batchTimer?.Dispose();
            _scope?.Dispose();
        }
    }
}
