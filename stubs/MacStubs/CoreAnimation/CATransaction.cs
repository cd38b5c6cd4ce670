// Stands in for Xamarin.Mac CoreAnimation.CATransaction, CoreAnimation (macOS layers): changes apply at once; the completion block runs at Commit.
using System;

namespace CoreAnimation
{
    public static class CATransaction
    {
        [ThreadStatic] static Action _completion;
        public static double AnimationDuration { get; set; }
        public static bool DisableActions { get; set; }
        public static CAMediaTimingFunction AnimationTimingFunction { get; set; }
        public static Action CompletionBlock { get => _completion; set => _completion = value; }
        public static void Begin() { }
        public static void Commit() { var c = _completion; _completion = null; c?.Invoke(); }
        public static void Flush() { }
    }
}
