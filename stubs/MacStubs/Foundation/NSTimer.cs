// Stands in for Xamarin.Mac Foundation.NSTimer, Foundation (macOS base framework): a System.Threading.Timer whose ticks run on the main thread (the only run loop here).
using System;
using System.Threading;

namespace Foundation
{
    public class NSTimer : NSObject
    {
        readonly Action<NSTimer> _action;
        readonly bool _repeats;
        readonly object _lock = new object();
        Timer _timer;
        bool _invalidated;
        NSTimer(TimeSpan interval, bool repeats, Action<NSTimer> action) { TimeInterval = interval.TotalSeconds; _repeats = repeats; _action = action; }
        public static NSTimer CreateScheduledTimer(double seconds, bool repeats, Action<NSTimer> block) => CreateScheduledTimer(TimeSpan.FromSeconds(seconds), repeats, block);
        public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action) => CreateScheduledTimer(when, false, action);
        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action<NSTimer> action) => CreateScheduledTimer(when, true, action);
        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action) => CreateScheduledTimer(TimeSpan.FromSeconds(seconds), true, action);
        public static NSTimer CreateScheduledTimer(TimeSpan when, bool repeats, Action<NSTimer> action)
        {
            var timer = new NSTimer(when, repeats, action);
            timer.Schedule();
            return timer;
        }
        /// <summary>A timer that waits until NSRunLoop.AddTimer schedules it.</summary>
        public static NSTimer CreateTimer(TimeSpan when, Action<NSTimer> action) => new NSTimer(when, false, action);
        internal void Schedule()
        {
            lock (_lock)
            {
                if (_invalidated || _timer != null) return;
                var when = TimeSpan.FromSeconds(TimeInterval);
                // An interval of zero or less becomes 1 ms here; Foundation uses 0.1 ms.
                var period = when <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : when;
                // A tick is posted to the main queue every period, even while earlier ticks still
                // wait there, so late ticks can pile up; Foundation fires a late repeating timer
                // only once.
                _timer = new Timer(_ => MainThreadQueue.Post(Tick), null, period, _repeats ? period : Timeout.InfiniteTimeSpan);
            }
        }
        void Tick() { if (!IsValid) return; if (!_repeats) Invalidate(); _action?.Invoke(this); }
        public double TimeInterval { get; }
        public bool IsValid => !_invalidated;
        public void Fire() => Tick();
        public void Invalidate() { lock (_lock) { _invalidated = true; _timer?.Dispose(); _timer = null; } }
        protected override void Dispose(bool disposing) { Invalidate(); base.Dispose(disposing); }
    }
}
