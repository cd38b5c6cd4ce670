/*
 * Runs an async body over the items of a sequence with a configurable concurrency limit, handing
 * the actual scheduling to ParallelAsyncEnumerator. ParallelAsyncOptions carries the scheduler,
 * cancellation token, concurrency limit and enumerator sleep, and works out the effective limit
 * from the request and the scheduler. ParallelAsync.ForEach validates its inputs and throws if the
 * token is already cancelled. It then awaits the enumerator's ForEach, returns its list of
 * ParallelAsyncTaskCompleted records, and disposes the enumerator afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Defines configurable options for Parallel operations.
    /// </summary>
    public class ParallelAsyncOptions
    {
        /// <summary>
        /// Defaults are the default scheduler, no cancellation, an unlimited degree of parallelism
        /// (-1) and a one-second enumerator sleep.
        /// </summary>
        public ParallelAsyncOptions()
        {
            TaskScheduler = TaskScheduler.Default;
            MaxDegreeOfParallelism = () => -1;
            CancellationToken = CancellationToken.None;
            EnumeratorSleep = TimeSpan.FromSeconds(1);
        }

        public TaskScheduler TaskScheduler { get; set; }

        public CancellationToken CancellationToken { get; set; }

        public TimeSpan EnumeratorSleep { get; set; }

        /// <summary>
        /// Stored as a delegate and invoked on every read of EffectiveMaxDegreeOfParallelism, so
        /// each read sees the current value.
        /// </summary>
        public Func<int> MaxDegreeOfParallelism { get; set; }

        /// <summary>
        /// A null TaskScheduler falls back to the scheduler of the current task context.
        /// </summary>
        public TaskScheduler EffectiveTaskScheduler => TaskScheduler ?? TaskScheduler.Current;

        public int EffectiveMaxDegreeOfParallelism
        {
            get
            {
                var maxDegreeOfParallelism = MaxDegreeOfParallelism();
                var taskSchedulerMaximumConcurrency = EffectiveTaskScheduler.MaximumConcurrencyLevel;
                // The requested limit is capped by the scheduler's own limit, unless that limit is
                // not positive or is int.MaxValue, as for the default scheduler. With a scheduler
                // limited to 4, -1 becomes 4, 8 becomes 4 and 2 stays 2; under the default
                // scheduler the request, including -1, is returned unchanged.
                if (taskSchedulerMaximumConcurrency > 0 && taskSchedulerMaximumConcurrency != int.MaxValue)
                {
                    maxDegreeOfParallelism = maxDegreeOfParallelism == -1
                        ? taskSchedulerMaximumConcurrency
                        : Math.Min(taskSchedulerMaximumConcurrency, maxDegreeOfParallelism);
                }

                return maxDegreeOfParallelism;
            }
        }
    }

    public class ParallelAsyncTaskCompleted
    {
        #region Properties

        public long Id { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public bool Canceled { get; set; }
        public bool Faulted { get; set; }

        #endregion
    }

    public static class ParallelAsync
    {
        #region Methods

        /// <summary>
        /// Overload for a plain sequence, which hands source and the options to
        /// ParallelAsyncEnumerator.
        /// </summary>
        public static async Task<IList<ParallelAsyncTaskCompleted>> ForEach<TSource>([NotNull] IEnumerable<TSource> source,
            [NotNull] ParallelAsyncOptions parallelOptions,
            [NotNull] ParallelAsyncForEachBody<TSource> body,
            [NotNull] Action<Exception> unhandledException)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (parallelOptions == null) throw new ArgumentNullException("parallelOptions");
            if (body == null) throw new ArgumentNullException("body");
            if (unhandledException == null) throw new ArgumentNullException("unhandledException");
            unhandledException = unhandledException ?? ((e) => { App.Logger.Error(e, "Unhandled exception in ParallelAsync.ForEach"); });
            // Cancellation before the loop starts throws OperationCanceledException without
            // creating the enumerator.
            parallelOptions.CancellationToken.ThrowIfCancellationRequested();
            // The using block keeps the enumerator alive until the awaited ForEach finishes, and
            // disposes it even if that call throws.
            using (var enumerator = new ParallelAsyncEnumerator<TSource>(source, parallelOptions))
            {
                return await enumerator.ForEach(body, unhandledException).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same steps as the overload above, for a caller-supplied IParallelEnumerator such as
        /// ParallelEnumeratorWrapper.
        /// </summary>
        public static async Task<IList<ParallelAsyncTaskCompleted>> ForEach<TSource>(
            [NotNull] IParallelEnumerator<TSource> source, [NotNull] ParallelAsyncOptions parallelOptions,
            [NotNull] ParallelAsyncForEachBody<TSource> body,
            [NotNull] Action<Exception> unhandledException)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (parallelOptions == null) throw new ArgumentNullException("parallelOptions");
            if (body == null) throw new ArgumentNullException("body");
            if (unhandledException == null) throw new ArgumentNullException("unhandledException");
            unhandledException = unhandledException ?? ((e) => { App.Logger.Error(e, "Unhandled exception in ParallelAsync.ForEach"); });
            parallelOptions.CancellationToken.ThrowIfCancellationRequested();
            using (var enumerator = new ParallelAsyncEnumerator<TSource>(source, parallelOptions))
            {
                return await enumerator.ForEach(body, unhandledException).ConfigureAwait(false);
            }
        }

        #endregion
    }
}
