/*
 * Wraps an observable so that each element is passed to an action and timed. If the action ran
 * longer than the limit, a warning callback receives the element and the elapsed milliseconds.
 */
using System;
using System.Reactive.Linq;
using System.Diagnostics;

namespace Amazon.CloudDrive.Services.Events
{
    public static class ObservableDoWithTimerWarningExtension
    {
        public static IObservable<T> DoWithTimerWarning<T>(this IObservable<T> observable, Action<T> action, int maxMilliseconds, Action<T, long> warningAction)
        {
            _ = observable ?? throw new ArgumentNullException(nameof(observable));
            _ = action ?? throw new ArgumentNullException(nameof(action));
            _ = warningAction ?? throw new ArgumentNullException(nameof(warningAction));

            // A single stopwatch is shared by every element of the returned observable, so timings
            // hold only while elements pass through one at a time.
            Stopwatch timer = null;
            return observable.Do(_ =>
            {
                timer = Stopwatch.StartNew();
            })
            .Do(action)
            .Do(e =>
            {
                // Strictly greater: with a limit of 1000, an action taking 1000 ms stays silent
                // and one taking 1001 ms warns. Elapsed time is read again for the callback.
                if (timer.ElapsedMilliseconds > maxMilliseconds)
                {
                    warningAction?.Invoke(e, timer.ElapsedMilliseconds);
                }
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IObservable`1<T> Amazon.CloudDrive.Services.Events.ObservableDoWithTimerWarningExtension::DoWithTimerWarning(System.IObservable`1<T>,System.Action`1<T>,System.Int32,System.Action`2<T,System.Int64>)' is null.");
        }
    }
}
