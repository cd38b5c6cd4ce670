// Stands in for Xamarin.Mac CoreAnimation.CAAnimationStateEventArgs, CoreAnimation (macOS layers).
using System;

namespace CoreAnimation
{
    public class CAAnimationStateEventArgs : EventArgs
    {
        public CAAnimationStateEventArgs(bool finished) { Finished = finished; }
        public bool Finished { get; }
    }
}
