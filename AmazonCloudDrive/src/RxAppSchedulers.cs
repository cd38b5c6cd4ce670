using System;
using System.Reactive.Concurrency;
using ReactiveUI;

namespace Amazon.CloudDrive;

/// <summary>
/// The schedulers of ReactiveUI (RxApp): the task pool, the main thread, and a clock-driven one.
/// </summary>
public class RxAppSchedulers : ISchedulers
{
    public IScheduler TaskpoolScheduler => RxApp.TaskpoolScheduler;

    public IScheduler TimeBasedScheduler => DefaultScheduler.Instance;

    public IScheduler MainThreadScheduler => RxApp.MainThreadScheduler;

    public DateTimeOffset Now => TimeBasedScheduler.Now;
}
