using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    ///     Service helping pop up windows synchronously with proper ordering and without race conditions.
    ///     First you ShowNext then await its end result. If another ShowNext happens next, it will be resumed after the current result is ready.
    /// </summary>
    public class WindowQueue<TParam> : IWindowQueue<TParam>, IDisposable
    {
        private readonly object _queueLock;
        private readonly LinkedList<TParam> _queue;
        private readonly SemaphoreSlim _sem;
        private readonly IAsyncWindowService<TParam> _asyncWindowService;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowQueue{TParam}"/> class.
        /// <param name="asyncWindowService">Async window service.</param>
        /// </summary>
        public WindowQueue(IAsyncWindowService<TParam> asyncWindowService)
        {
            _queueLock = new object();
            _queue = new LinkedList<TParam>();
            _sem = new SemaphoreSlim(1, 1);
            _asyncWindowService = asyncWindowService;
        }

        [CanBeNull]
        public TParam Current { get; private set; }

        /// <summary>
        /// Removes a pending item before it is shown; the dialog already in Current is unaffected.
        /// For reference types, no match leaves the queue unchanged.
        /// </summary>
        public void RemoveFirst(Func<TParam, bool> predicate)
        {
            lock (_queueLock)
            {
                var item = _queue.FirstOrDefault(predicate);
                if (item != null)
                {
                    _queue.Remove(item);
                }
            }
        }

        public async Task ShowNext(TParam param)
        {
            // The item is queued before the wait, so whichever caller holds the semaphore also
            // shows items queued by others. Each caller's task completes only after its own dialog
            // has closed. The draining caller's task also waits for dialogs queued later.
            Enqueue(param);
            // A count of 1 allows only one draining loop at a time, so dialogs appear one by one
            // in queue order.
            await _sem.WaitAsync().ConfigureAwait(false);
            try
            {
                while (MoveNext())
                {
                    await _asyncWindowService.ShowDialog(Current).ConfigureAwait(false);
                }
            }
            finally
            {
                // Releasing in finally keeps a failing dialog from blocking the queue. The
                // exception reaches that caller, and items still queued wait for the next
                // ShowNext.
                _sem.Release();
            }
        }


        private void Enqueue(TParam param)
        {
            lock (_queueLock)
            {
                _queue.AddLast(param);
            }
        }

        private bool MoveNext()
        {
            lock (_queueLock)
            {
                if (_queue.Any())
                {
                    Current = _queue.First.Value;
                    _queue.RemoveFirst();
                    return true;
                }

                // Current is reset to default once the queue is empty, so it is set only while a
                // dialog is showing.
                Current = default;
                return false;
            }
        }


        /// <summary>
        /// After disposal, ShowNext throws ObjectDisposedException when it waits on the semaphore.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _sem?.Dispose();
            }
        }
    }
}
