// Stands in for Xamarin.Mac CoreFoundation.DispatchTime, CoreFoundation (macOS).
using System;
using System.Threading;

namespace CoreFoundation
{
    public struct DispatchTime
    {
        public static readonly DispatchTime Now = new DispatchTime(TimeSpan.Zero);
        public static readonly DispatchTime Forever = new DispatchTime(Timeout.InfiniteTimeSpan);
        internal DispatchTime(TimeSpan delay) { Delay = delay; }
        public DispatchTime(DispatchTime when, TimeSpan delta) { Delay = when.Delay + delta; }
        public DispatchTime(DispatchTime when, long deltaNanoseconds) { Delay = when.Delay + TimeSpan.FromTicks(deltaNanoseconds / 100); }
        internal TimeSpan Delay { get; }
    }
}
