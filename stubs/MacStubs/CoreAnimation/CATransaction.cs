// Stands in for Xamarin.Mac CoreAnimation.CATransaction, CoreAnimation (macOS layers): changes apply at once; the completion block runs at Commit.
using System;

namespace CoreAnimation
{
    public static class CATransaction
    {
        [ThreadStatic] static Action _completion;
        public static double AnimationDuration { get; set; }
        public static void Begin() { }
        public static void Commit() { var c = _completion; _completion = null; c?.Invoke(); }
        public static void Flush() { }
    }
}
