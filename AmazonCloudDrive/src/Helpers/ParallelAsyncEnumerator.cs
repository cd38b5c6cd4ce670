/*
 * Runs an async body over items pulled from a source, keeping running tasks under a limit that is
 * read afresh on each pass. ForEach starts a task whenever a slot is free and the source yields an
 * item, and otherwise waits for a task to end. Each finished task becomes a record keyed by its
 * start index, and its fault goes to the unhandledException callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Runs a body over the items of a source, at most EffectiveMaxDegreeOfParallelism at a time
    /// on the options' scheduler. When the source has nothing to hand out while bodies still run,
    /// it is asked again after one of them ends (or EnumeratorSleep); it ends when the source has
    /// nothing and no body runs, or on cancellation.
    /// </summary>
    public class ParallelAsyncEnumerator<TSource> : IDisposable
    {
        private readonly IParallelEnumerator<TSource> _source;
        private readonly ParallelAsyncOptions _options;

        public ParallelAsyncEnumerator([NotNull] IEnumerable<TSource> source, [NotNull] ParallelAsyncOptions options)
            : this(new ParallelEnumeratorWrapper<TSource>(source), options)
        {
        }

        public ParallelAsyncEnumerator([NotNull] IParallelEnumerator<TSource> source, [NotNull] ParallelAsyncOptions options)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public async Task<IList<ParallelAsyncTaskCompleted>> ForEach([NotNull] ParallelAsyncForEachBody<TSource> body, [NotNull] Action<Exception> unhandledException)
        {
            if (body == null) throw new ArgumentNullException(nameof(body));
            if (unhandledException == null) throw new ArgumentNullException(nameof(unhandledException));

            var token = _options.CancellationToken;
            var completed = new List<ParallelAsyncTaskCompleted>();
            // Each running task mapped to the index it was started with, which becomes its
            // record's Id.
            var running = new Dictionary<Task, long>();
            var index = 0;

            while (!token.IsCancellationRequested)
            {
                var limit = _options.EffectiveMaxDegreeOfParallelism;
                // Zero or less means no limit.
                if (limit <= 0) limit = int.MaxValue;

                // The source is only asked while a slot is free; it gets the next index and how
                // many tasks run.
                if (running.Count < limit && _source.TryMoveNext(index, running.Count, out var value, token))
                {
                    var item = value;
                    var task = Task.Factory.StartNew(() => body(item, token), token, TaskCreationOptions.None, _options.EffectiveTaskScheduler).Unwrap();
                    running[task] = index++;
                    continue;
                }

                if (running.Count == 0)
                {
                    break;
                }

                // Below the limit the loop wakes after EnumeratorSleep to ask the source again. At
                // the limit only a task ending or cancellation wakes it, so with a limit of 2 a
                // third item waits for one of the two.
                var waitForSource = running.Count < limit ? Task.Delay(_options.EnumeratorSleep, token) : Task.Delay(Timeout.Infinite, token);
                var finished = await Task.WhenAny(running.Keys.Append(waitForSource)).ConfigureAwait(false);
                // Several tasks may have ended together, so every completed one is recorded and
                // removed.
                foreach (var done in running.Keys.Where(t => t.IsCompleted).ToList())
                {
                    completed.Add(Complete(done, running[done], unhandledException));
                    running.Remove(done);
                }
            }

            // After cancellation, tasks still running are awaited so each gets a record; their
            // exceptions are swallowed here and reported through Complete.
            foreach (var pair in running)
            {
                try
                {
                    await pair.Key.ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Recorded below.
                }

                completed.Add(Complete(pair.Key, pair.Value, unhandledException));
            }

            return completed;
        }

        public void Dispose()
        {
            _source.Dispose();
        }

        private static ParallelAsyncTaskCompleted Complete(Task task, long id, Action<Exception> unhandledException)
        {
            if (task.IsFaulted && task.Exception != null)
            {
                // A single inner exception is passed unwrapped; several go on as the
                // AggregateException.
                unhandledException(task.Exception.InnerExceptions.Count == 1 ? task.Exception.InnerException : task.Exception);
            }

            return new ParallelAsyncTaskCompleted
            {
                Id = id,
                Timestamp = DateTimeOffset.UtcNow,
                Canceled = task.IsCanceled,
                Faulted = task.IsFaulted
            };
        }
    }
}
