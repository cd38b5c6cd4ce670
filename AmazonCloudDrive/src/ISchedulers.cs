using System;
using System.Reactive.Concurrency;


using Splat;

namespace Amazon.CloudDrive;

public interface ISchedulers
{
    /// <summary>
    ///   <para>
    ///     This scheduler can be used for non-UI tasks that you want to kick off into the
    ///     background, but not let run away from you (i.e. they queue on the CPU instead of
    ///     starting a billion threads. If you have a long-running task that should be on ThreadPool,
    ///     and it itself has asynchronous methods, you should use `Task.Run` and `await` your
    ///     potentially long-running operation.
    ///   </para>
    ///   <para>
    ///     More specifically, this maps to `TaskPoolScheduler.Default`, which is a custom scheduler
    ///     that uses Task (TPL) and the Immediate scheduler to try and not be wasteful with
    ///     threads. If you are already running on a ThreadPool thread, you should use
    ///     `CurrentThreadScheduler` (which executes Actions immediately) or `ImmediateScheduler`
    ///     (which queues Actions up to be run after your current method finishes)
    ///   </para>
    /// </summary>
    IScheduler TaskpoolScheduler { get; }

    /// <summary>
    /// Scheduler for timers and delays; injected so tests can substitute a virtual-time scheduler.
    /// </summary>
    IScheduler TimeBasedScheduler { get; }

    /// <summary>
    /// UI work must be observed on this scheduler.
    /// </summary>
    IScheduler MainThreadScheduler { get; }

    /// <summary>
    /// Current time taken from the schedulers, so time-dependent logic can be driven by the same
    /// clock as the injected schedulers.
    /// </summary>
    DateTimeOffset Now { get; }
}
