// Stands in for Xamarin.Mac CoreAnimation.CALayer, CoreAnimation (macOS layers): keeps its look and sublayers; nothing is drawn.
using System;
using System.Collections.Generic;
using Foundation;
using CoreGraphics;

namespace CoreAnimation
{
    /// <summary>
    /// Unlike Core Animation, an added animation finishes at once, calling its delegate and events
    /// before AddAnimation returns. Bounds always has a zero origin and follows Frame, while
    /// Position and AnchorPoint never move the frame.
    /// </summary>
    public class CALayer : NSObject
    {
        readonly List<CALayer> _sublayers = new List<CALayer>();
        readonly Dictionary<string, CAAnimation> _animations = new Dictionary<string, CAAnimation>();
        public CALayer() { }
        public static CALayer Create() => new CALayer();
        public virtual CGRect Frame { get; set; }
        public virtual CGRect Bounds { get => new CGRect(CGPoint.Empty, Frame.Size); set => Frame = new CGRect(Frame.Location, value.Size); }
        public virtual CGPoint Position { get; set; }
        public virtual CGPoint AnchorPoint { get; set; } = new CGPoint(0.5, 0.5);
        public virtual CGColor BackgroundColor { get; set; }
        public virtual CGColor BorderColor { get; set; }
        public virtual nfloat BorderWidth { get; set; }
        public virtual nfloat CornerRadius { get; set; }
        public virtual bool MasksToBounds { get; set; }
        public virtual float Opacity { get; set; } = 1;
        public virtual bool Hidden { get; set; }
        public virtual CGColor ShadowColor { get; set; }
        public virtual float ShadowOpacity { get; set; }
        public virtual nfloat ShadowRadius { get; set; }
        public virtual CGSize ShadowOffset { get; set; }
        public virtual CGImage Contents { get; set; }
        public virtual nfloat ZPosition { get; set; }
        public virtual string Name { get; set; }
        public virtual CALayer SuperLayer { get; private set; }
        public virtual void AddSublayer(CALayer layer) { layer.RemoveFromSuperLayer(); _sublayers.Add(layer); layer.SuperLayer = this; }
        public virtual void RemoveFromSuperLayer() { SuperLayer?._sublayers.Remove(this); SuperLayer = null; }
        public virtual void AddAnimation(CAAnimation animation, string key) { _animations[key ?? Guid.NewGuid().ToString()] = animation; animation.Finish(); }
        public virtual void RemoveAllAnimations() => _animations.Clear();
        public virtual void LayoutIfNeeded() { }
    }
}
