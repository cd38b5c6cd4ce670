/*
 * Base class for startup steps. ShouldRun and Run wrap the overridable InternalShouldRun and
 * InternalRun with logging and crash reporting. By default a step runs when ShouldRunAtStartup
 * holds for its concrete type, and Name is that type's name.
 */
using Serilog.Events;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks;

public abstract class StartupTask : ReactiveLiteObject, IStartupTask
{
    protected abstract Task InternalRun(StartupContext args);
    public virtual string Name => GetType().Name;

    public Task<bool> ShouldRun(StartupContext args)
    {
        _ = args ?? throw new ArgumentNullException(nameof(args));
#pragma warning disable
        // A faulted check goes to App.WriteCrashLog, and reading t.Result then rethrows, so the
        // returned task still faults; a false result is logged as skipped.
        return InternalShouldRun(args).ContinueWith(t =>
        {
            if (t.Exception != null)
            {
                App.WriteCrashLog(HealthMetrics.Crash.App, t.Exception);
            }
            else if (!t.Result)
            {
                App.Logger.Information("{0} Skipped", Name);
            }

            return t.Result;
        });
    }

    public virtual Task Run(StartupContext args)
    {
        _ = args ?? throw new ArgumentNullException(nameof(args));

        App.Logger.Information("{0} Started", Name);
        var sw = Stopwatch.StartNew();
        // The continuation logs the elapsed time and passes any exception to App.WriteCrashLog
        // without rethrowing, so the returned task completes normally even when InternalRun's task
        // faulted; an exception thrown synchronously by InternalRun escapes before this point.
        return InternalRun(args).ContinueWith(t =>
        {
            sw.Stop();
            App.Logger.Information("{0} Ended: {1} Elapsed", Name, sw.Elapsed);
            if (t.Exception != null)
            {
                App.WriteCrashLog(HealthMetrics.Crash.App, t.Exception);
            }
        });
#pragma warning restore
    }

    protected virtual Task<bool> InternalShouldRun(StartupContext args)
    {
        return Task.FromResult(GetType().ShouldRunAtStartup());
    }
}
