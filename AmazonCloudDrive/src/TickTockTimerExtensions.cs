using System;
using System.Reactive.Linq;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Extension helpers that turn a TickTockTimer's Tick stream into repeating callbacks gated by
    /// a condition or by a minimum interval.
    /// </summary>
    public static class TickTockTimerExtensions
    {
        /// <summary>
        /// A repeating conditional timer that allows us to meet a certain condition before executing
        /// </summary>
        /// <param name="timer">Timer to use</param>
        /// <param name="when">Condition to meet before executing</param>
        /// <param name="onNext">Method to execute when the Tick requirement is met</param>
        /// <param name="onError">Exceptions go here, but will crash by default</param>
        /// <param name="lastRan">The date/time for when this was last executed.</param>
        /// <returns>Returns the IDisposable from Subscribe</returns>
        public static IDisposable TickWhen(this TickTockTimer timer, TickWhen when, Action<DateTimeOffset> onNext, Action<Exception> onError = null, DateTimeOffset? lastRan = null)
        {
            timer.ThrowArgumentNullExceptionIfNull(nameof(timer));
            when.ThrowArgumentNullExceptionIfNull(nameof(when));
            onNext.ThrowArgumentNullExceptionIfNull(nameof(onNext));

            // Re-entrancy guard for this subscription only; while onNext runs, further ticks
            // return immediately rather than queueing a second call.
            var locked = false;
            // With no previous run, MinValue stands in as "never ran", so the first tick that
            // satisfies the condition can fire.
            lastRan = lastRan ?? DateTimeOffset.MinValue;

            if (onError == null)
            {
                // With no handler supplied, a failing onNext is written to the crash log under the
                // timer metric instead of escaping the subscription.
                onError = e => App.WriteCrashLog(HealthMetrics.Crash.Timer, e);
            }

            return timer.Tick.Subscribe(tick =>
                                               {
                                                   if (locked)
                                                   {
                                                       return;
                                                   }

                                                   // The condition sees the tick time and the last run
                                                   // time, so it can decide on elapsed time or on any
                                                   // other state it captures.
                                                   if (!when(tick, lastRan.Value))
                                                   {
                                                       return;
                                                   }

                                                   // this instance would be updated no matter if it has finished running because 
                                                   // when called once, it should only tick at a later time and whatever intensive logic it has to 
                                                   // deal with should already be finished by then.
                                                   // so setting this right away before calling onNext should stop hundreds if not thousands
                                                   // of executions of onNext from occurring
                                                   lastRan = DateTimeOffset.Now;

                                                   try
                                                   {
                                                       // Set just before onNext and cleared in finally, so
                                                       // the guard is released even when onNext throws.
                                                       locked = true;
                                                       onNext(tick);
                                                   }
                                                   catch (Exception exception)
                                                   {
                                                       // An exception thrown by onError itself is not
                                                       // caught here and propagates out of the Tick
                                                       // subscription after finally runs.
                                                       onError(exception);
                                                   }
                                                   finally
                                                   {
                                                       locked = false;
                                                   }
                                               });
        }

        /// <summary>
        /// A repeating conditional timer that allows us to meet a certain condition before executing
        /// </summary>
        /// <param name="timer">TickTockTimer to use</param>
        /// <param name="time">Time to wait between executions</param>
        /// <param name="onNext">Method to execute when the Tick requirement is met</param>
        /// <param name="onError">Exceptions go here, but will crash by default</param>
        /// <param name="lastRefreshed">The date/time for when this was last executed.</param>
        /// <returns>Returns the IDisposable from Subscribe</returns>
        public static IDisposable TickEvery(this TickTockTimer timer, Func<TimeSpan> time, Action<DateTimeOffset> onNext, Action<Exception> onError = null, DateTimeOffset? lastRefreshed = null)
        {
            timer.ThrowArgumentNullExceptionIfNull(nameof(timer));
            time.ThrowArgumentNullExceptionIfNull(nameof(time));
            onNext.ThrowArgumentNullExceptionIfNull(nameof(onNext));

            // Re-entrancy guard as in TickWhen; ticks arriving during a long onNext are dropped,
            // not deferred.
            var locked = false;
            // MinValue makes the first comparison pass on the first tick, so onNext fires at once
            // unless a previous run time is given.
            lastRefreshed = lastRefreshed ?? DateTimeOffset.MinValue;

            if (onError == null)
            {
                onError = e => App.WriteCrashLog(HealthMetrics.Crash.Timer, e);
            }

            return timer.Tick.Subscribe(tick =>
                                               {
                                                   if (locked)
                                                   {
                                                       return;
                                                   }

                                                   // The interval is read on every tick, so a changed
                                                   // TimeSpan takes effect without resubscribing. For
                                                   // example, lastRefreshed 10:00:00 with a 5-minute
                                                   // interval skips every tick up to and including
                                                   // 10:05:00.
                                                   if (tick <= lastRefreshed + time())
                                                   {
                                                       return;
                                                   }

                                                   // this instance would be updated no matter if it has finished running because 
                                                   // when called once, it should only tick at a later time and whatever intensive logic it has to 
                                                   // deal with should already be finished by then.
                                                   // so setting this right away before calling onNext should stop hundreds if not thousands
                                                   // of executions of onNext from occurring
                                                   lastRefreshed = DateTimeOffset.Now;

                                                   try
                                                   {
                                                       locked = true;
                                                       onNext(tick);
                                                   }
                                                   catch (Exception e)
                                                   {
                                                       onError(e);
                                                   }
                                                   finally
                                                   {
                                                       locked = false;
                                                   }
                                               });
        }
    }
}
