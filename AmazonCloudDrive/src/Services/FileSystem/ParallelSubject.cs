using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// A subject whose OnNext returns at once: each value is handed to the subscribers on the
    /// thread pool, at most maxParallel values at a time, so a slow subscriber does not block the
    /// producer's queue.
    /// </summary>
    public class ParallelSubject<T> : ISubject<T>, IDisposable
    {
        private readonly Subject<T> _subject = new Subject<T>();
        private readonly SemaphoreSlim _slots;

        public ParallelSubject(int maxParallel)
        {
            _slots = new SemaphoreSlim(maxParallel, maxParallel);
        }

        public void OnNext(T value)
        {
            Task.Run(async () =>
            {
                await _slots.WaitAsync().ConfigureAwait(false);
                try
                {
                    _subject.OnNext(value);
                }
                finally
                {
                    _slots.Release();
                }
            });
        }

        public void OnError(Exception error) => _subject.OnError(error);

        public void OnCompleted() => _subject.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);

        public void Dispose() => _subject.Dispose();
    }
}
