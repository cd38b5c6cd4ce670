// Stands in for Xamarin.Mac Foundation.NSTimer, Foundation (macOS base framework): a System.Threading.Timer whose ticks run on the main thread.
using System;
using System.Threading;

namespace Foundation
{
    public class NSTimer : NSObject
    {
        readonly Action<NSTimer> _action;
        readonly bool _repeats;
        Timer _timer;
        NSTimer(TimeSpan interval, bool repeats, Action<NSTimer> action) { TimeInterval = interval.TotalSeconds; _repeats = repeats; _action = action; }
        public static NSTimer CreateScheduledTimer(double seconds, bool repeats, Action<NSTimer> block) => CreateScheduledTimer(TimeSpan.FromSeconds(seconds), repeats, block);
        public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action) => CreateScheduledTimer(when, false, action);
        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action<NSTimer> action) => CreateScheduledTimer(when, true, action);
        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action) => CreateScheduledTimer(TimeSpan.FromSeconds(seconds), true, action);
        public static NSTimer CreateScheduledTimer(TimeSpan when, bool repeats, Action<NSTimer> action)
        {
            var timer = new NSTimer(when, repeats, action);
            var period = when <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : when;
            timer._timer = new Timer(_ => MainThreadQueue.Post(timer.Tick), null, period, repeats ? period : Timeout.InfiniteTimeSpan);
            return timer;
        }
        void Tick() { if (!IsValid) return; if (!_repeats) Invalidate(); _action?.Invoke(this); }
        public double TimeInterval { get; }
        public bool IsValid => _timer != null;
        public void Fire() => Tick();
        public void Invalidate() { _timer?.Dispose(); _timer = null; }
        protected override void Dispose(bool disposing) { Invalidate(); base.Dispose(disposing); }
    }
}
