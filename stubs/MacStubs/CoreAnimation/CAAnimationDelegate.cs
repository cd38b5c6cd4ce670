// Stands in for Xamarin.Mac CoreAnimation.CAAnimationDelegate, CoreAnimation (macOS layers).
using System;
using Foundation;

namespace CoreAnimation
{
    public class CAAnimationDelegate : NSObject
    {
        public virtual void AnimationStarted(CAAnimation anim) { }
        public virtual void AnimationStopped(CAAnimation anim, bool finished) { }
    }
}
