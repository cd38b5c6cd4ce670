using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace System.Threading.Tasks
{
    [ExcludeFromCodeCoverage]
    public static class TaskExtensions
    {
        /// <summary>
        ///     Marks a task that should continue running in the background completely independent of the caller task.
        /// </summary>
        /// <param name="task"> The task to fire and forget. </param>
        public static void InBackground(this Task task)
        {
            // Only checks the argument and returns. The task keeps running either way.
            if (task == null)
                throw new ArgumentNullException("task", "[NullGuard] task is null.");
        }

        public static Task WaitAsync(this Task task, CancellationToken cancellationToken)
        {
            if (task == null)
                throw new ArgumentNullException("task", "[NullGuard] task is null.");

            // A completed task returns immediately, even if it faulted or was cancelled, and its
            // exception is not rethrown here.
            if (task.IsCompleted)
                return Task.FromResult(true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task System.Threading.Tasks.TaskExtensions::WaitAsync(System.Threading.Tasks.Task,System.Threading.CancellationToken)' is null.");

            // Blocks a thread-pool thread until the task finishes. A fault surfaces as
            // AggregateException and cancellation as OperationCanceledException. A token that is
            // already cancelled gives a cancelled task without waiting.
            return Task.Run(() => task.Wait(cancellationToken), cancellationToken) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task System.Threading.Tasks.TaskExtensions::WaitAsync(System.Threading.Tasks.Task,System.Threading.CancellationToken)' is null.");
        }

        public static Task<bool> WaitAsync(this Task task, TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (task == null)
                throw new ArgumentNullException("task", "[NullGuard] task is null.");

            // Rounds to whole milliseconds, so 1.5 s becomes 1500. InfiniteTimeSpan becomes -1, an
            // infinite wait. Spans beyond Int32 range throw OverflowException.
            return task.WaitAsync(Convert.ToInt32(timeout.TotalMilliseconds), cancellationToken) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> System.Threading.Tasks.TaskExtensions::WaitAsync(System.Threading.Tasks.Task,System.TimeSpan,System.Threading.CancellationToken)' is null.");
        }

        /// <summary>
        ///     Waits up to <paramref name="millisecondsTimeout" /> for a task to return.
        /// </summary>
        /// <param name="task"> The task to wait for. </param>
        /// <param name="millisecondsTimeout"> The timeout in milliseconds. </param>
        /// <param name="cancellationToken"> A cancellation token to cancel the wait. </param>
        /// <returns> Yields true if the task returns within the specified time else yields false. </returns>
        public static Task<bool> WaitAsync(this Task task, int millisecondsTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (task == null)
                throw new ArgumentNullException("task", "[NullGuard] task is null.");

            if (task.IsCompleted)
                return Task.FromResult(true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> System.Threading.Tasks.TaskExtensions::WaitAsync(System.Threading.Tasks.Task,System.Int32,System.Threading.CancellationToken)' is null.");

            // Wait returns false when the timeout elapses first. The task itself is not stopped.
            return Task.Run(() => task.Wait(millisecondsTimeout, cancellationToken), cancellationToken) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> System.Threading.Tasks.TaskExtensions::WaitAsync(System.Threading.Tasks.Task,System.Int32,System.Threading.CancellationToken)' is null.");
        }

        /// <summary>
        /// Starts a task with a limited timeout.
        /// </summary>
        /// <param name="task">The task that represents the logic.</param>
        /// <param name="taskCompletionSource">The Task Completion source that allows us to force completion from inside the logic of the task.</param>
        /// <param name="timeoutTimeSpan">The timeout Time span</param>
        public static async Task<bool> StartWithTimeout(this Task task, TaskCompletionSource<bool> taskCompletionSource, TimeSpan timeoutTimeSpan)
        {
            if (task == null)
                throw new ArgumentNullException("task", "[NullGuard] task is null.");

            if (taskCompletionSource == null)
                throw new ArgumentNullException("taskCompletionSource", "[NullGuard] taskCompletionSource is null.");

            // Requires a task that has not been started. Start throws InvalidOperationException
            // otherwise.
            task.Start();

            // This delay is not cancelled, so its timer runs until it elapses even when the
            // completion source wins.
            Task delayTask = Task.Delay(timeoutTimeSpan);

            // Races against the completion source rather than the started task. Finishing the task
            // alone does not end the wait.
            var firstTaskToComplete = await Task.WhenAny(delayTask, taskCompletionSource.Task)
                .ConfigureAwait(false);

            return firstTaskToComplete != delayTask;
        }

        /// <summary>
        ///     Observes task the task and if the task faulted it logs the fault. This allows un-awaited tasks to log any fault
        ///     since the task's exception was observed during finalization.
        /// </summary>
        /// <param name="task"> The task to be observed. </param>
        /// <returns> task </returns>
        public static Task ObserveFaults(this Task task)
        {
            if (task == null)
                throw new ArgumentNullException("task", "[NullGuard] task is null.");

            // Returns the continuation, not the original task. Awaiting the result does not
            // rethrow the original fault.
            return task.ContinueWith(t =>
            {
                // Reading Exception marks the fault as observed, so it is not reported again as
                // unobserved. Cancelled or successful tasks log nothing.
                if (t.Exception != null)
                {
                    Amazon.CloudDrive.App.Logger.Error(t.Exception, "Default task fault observer triggered.");
                }
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task System.Threading.Tasks.TaskExtensions::ObserveFaults(System.Threading.Tasks.Task)' is null.");
        }

        /// <summary>
        ///     Waits for all tasks to complete.  If any tasks is faulted then it throws an AggregateException aggregating all
        ///     task exceptions.
        /// </summary>
        /// <typeparam name="T"> Result type of the tasks. </typeparam>
        /// <param name="tasks"> The tasks to wait for. </param>
        /// <returns> All task results in an array. </returns>
        public static Task<WrapResult<T>[]> WrapWhenAll<T>(this IEnumerable<Task<T>> tasks)
        {
            if (tasks == null)
                throw new ArgumentNullException("tasks", "[NullGuard] tasks is null.");

            // Never faults because of an input task. Results keep input order, and an empty
            // sequence yields an empty array.
            return Task.WhenAll(tasks.Select(Wrap<T>)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Threading.Tasks.WrapResult`1<T>[]> System.Threading.Tasks.TaskExtensions::WrapWhenAll(System.Collections.Generic.IEnumerable`1<System.Threading.Tasks.Task`1<T>>)' is null.");
        }

        /// <summary>
        /// Turns every outcome into a result value. Cancellation is caught as well and becomes a
        /// failed result.
        /// </summary>
        private static async Task<WrapResult<T>> Wrap<T>(Task<T> task)
        {
            try
            {
                T result = await task.ConfigureAwait(false);
                // A null result makes this constructor throw, and the catch below turns it into a
                // failed result with ArgumentNullException.
                return new WrapResult<T>(result);
            }
            catch (Exception ex)
            {
                return new WrapResult<T>(ex);
            }
        }

        public static ConfiguredTaskAwaitable<T> NoContext<T>(this Task<T> task)
        {
            if (task == null)
                throw new ArgumentNullException("task", "[NullGuard] task is null.");

            return task.ConfigureAwait(false);
        }

        /// <summary>
        /// Continuations after the await do not resume on the captured synchronization context.
        /// </summary>
        public static ConfiguredTaskAwaitable NoContext(this Task task)
        {
            if (task == null)
                throw new ArgumentNullException("task", "[NullGuard] task is null.");

            return task.ConfigureAwait(false);
        }
    }
}
