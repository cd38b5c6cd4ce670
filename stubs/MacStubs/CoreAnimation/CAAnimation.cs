// Stands in for Xamarin.Mac CoreAnimation.CAAnimation, CoreAnimation (macOS layers): an animation ends as soon as it is added: its delegate and completion run at once.
using System;
using Foundation;

namespace CoreAnimation
{
    public class CAAnimation : NSObject
    {
        public CAAnimation() { }
        public virtual double Duration { get; set; }
        public virtual double BeginTime { get; set; }
        public virtual float RepeatCount { get; set; }
        public virtual bool Autoreverses { get; set; }
        public virtual bool RemovedOnCompletion { get; set; } = true;
        public virtual string FillMode { get; set; }
        public virtual CAMediaTimingFunction TimingFunction { get; set; }
        public virtual CAAnimationDelegate Delegate { get; set; }
        public event EventHandler AnimationStarted;
        public event EventHandler<CAAnimationStateEventArgs> AnimationStopped;
        internal void Finish()
        {
            Delegate?.AnimationStarted(this);
            AnimationStarted?.Invoke(this, EventArgs.Empty);
            Delegate?.AnimationStopped(this, true);
            AnimationStopped?.Invoke(this, new CAAnimationStateEventArgs(true));
        }
        public virtual bool AutoReverses { get => Autoreverses; set => Autoreverses = value; }
        public virtual double RepeatDuration { get; set; }
        public virtual float Speed { get; set; } = 1;
        public virtual double TimeOffset { get; set; }
    }
}
