/*
 * Base class for workers whose work is one long-running asynchronous loop. Start launches the
 * derived RunLoop on the thread pool and registers a timer that checks, every
 * WorkerRunLoopCheckInSeconds, that the loop is still alive and relaunches it if not. Each launch
 * gets a fresh cancellation source, and Stop cancels it and waits for the loop to end. _task and
 * the swap of token sources are guarded by _taskLock, so the timer and Start or Stop cannot launch
 * two loops at once.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Serilog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workers
{
    public abstract class RunLoopWorker : IWorker
    {
        /// <summary>
        /// Guards _task; Monitor locks are reentrant, so the nested locking in
        /// VerifyRunLoopIsRunning works.
        /// </summary>
        private readonly object _taskLock = new object();

        /// <summary>
        /// Token source of the loop that is running now; it is swapped atomically so that only one
        /// caller cancels and disposes it.
        /// </summary>
        private CancellationTokenSource _shouldRunCts;
        /// <summary>
        /// The continuation wrapping the running loop; it is set back to null when the loop ends,
        /// which is what lets a relaunch happen.
        /// </summary>
        private Task _task;
        private IDisposable _unsubscribeTimer;

        protected RunLoopWorker(IAppSettings appSettings, TickTockTimer timer, ILogger logger)
        {
            AppSettings = appSettings;
            Timer = timer;
            Logger = logger;
        }

        public abstract HealthMetrics.WorkerCrash WorkerCrashMetric { get; }
        public abstract HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric { get; }
        public abstract Action<Exception> UnhandledException { get; set; }
        protected IAppSettings AppSettings { get; }
        protected ILogger Logger { get; }
        protected TickTockTimer Timer { get; }

        public virtual Task<bool> Start()
        {
            return StartRunLoop();
        }

        /// <summary>
        /// Stops the loop, waits for it, then starts it again; the restart is skipped if stopping
        /// reports failure.
        /// </summary>
        protected async Task<bool> ResetRunLoop(Exception exc = null)
        {
            if (exc != null)
                Logger.Error(exc, "resetting the RunLoop because of an error.");
            else
                Logger.Information("resetting the RunLoop");
                
            var r = await StopRunLoop().ConfigureAwait(false);

            if(r)
            {
                r = await StartRunLoop().ConfigureAwait(false);
            }

            return r;
        }

        protected Task<bool> StartRunLoop()
        {
            MakeSureRunLoopRunning();

            // Each tick reads the check interval again; a crashed or finished loop is relaunched
            // on the next check.
            _unsubscribeTimer = Timer.TickEvery(() => TimeSpan.FromSeconds(AppSettings.WorkerRunLoopCheckInSeconds),
                                                VerifyRunLoopIsRunning,
                                                UnhandledException);

            return Task.FromResult(true);
        }

        protected abstract Task RunLoop(CancellationToken cancellationToken);

        public virtual Task<bool> Stop()
        {
            return StopRunLoop();
        }

        protected async Task<bool> StopRunLoop()
        {
            // The watchdog is removed first, so it cannot relaunch the loop while it is being
            // stopped.
            _unsubscribeTimer?.Dispose();
            // Whoever takes the source out of the field cancels and disposes it; a concurrent or
            // repeated Stop gets null and skips both.
            var taskTokenSource = Interlocked.Exchange(ref _shouldRunCts, null);

            try
            {
                taskTokenSource?.Cancel();

                Task task;
                lock (_taskLock)
                {
                    task = _task;
                }


                // Waits for the loop and its continuation to finish, so the token source is
                // disposed only after the loop stops using it.
                if (task != null)
                    await task.ConfigureAwait(false);
            }
            finally
            {
                taskTokenSource?.Dispose();
            }

            return true;
        }

        public bool RunLoopIsRunning
        {
            get
            {
                lock (_taskLock)
                {
                    return _task != null && !_task.IsCompleted;
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void VerifyRunLoopIsRunning(DateTimeOffset tick)
        {
            lock (_taskLock)
            {
                if (!RunLoopIsRunning)
                    MakeSureRunLoopRunning();
            }
        }

        private void MakeSureRunLoopRunning()
        {
            lock (_taskLock)
            {
                // A loop that is still running is left alone; only a missing or completed task is
                // replaced.
                if (_task != null && !_task.IsCompleted)
                {
                    Logger.Debug("RunLoop already running");
                    return;
                }

                var newToken = new CancellationTokenSource();
                var oldToken = Interlocked.Exchange(ref _shouldRunCts, newToken);
                // Any earlier token is cancelled before the new loop starts, so an older loop
                // still running cannot keep going beside it.
                oldToken?.Cancel();
                oldToken?.Dispose();

                // The continuation reports a faulted loop through UnhandledException and then
                // clears _task, so the next watchdog check starts a new loop.
                _task = Task.Run(() => RunLoop(newToken))
                            .ContinueWith(t =>
                                          {
                                              if (t.Exception != null) UnhandledException.Invoke(t.Exception);

                                              lock (_taskLock)
                                              {
                                                  _task = null;
                                              }
                                          }, TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        /// <summary>
        /// Calls the derived RunLoop again each time it returns until cancellation is requested. An
        /// exception thrown after cancellation is logged and ends the loop quietly; any other
        /// exception escapes, faulting the task for the continuation above.
        /// </summary>
        private async Task RunLoop(CancellationTokenSource shouldRun)
        {
            while (!shouldRun.IsCancellationRequested)
            {
                try
                {
                    await RunLoop(shouldRun.Token).ConfigureAwait(false);
                }
                catch (Exception exc) when (shouldRun.IsCancellationRequested)
                {
                    Logger.Error(exc, "failed while shouldRun had requested a cancellation.");
                }
            }
        }
    }
}
