// Stands in for Xamarin.Mac CoreAnimation.CALayer, CoreAnimation (macOS layers): keeps its look and sublayers; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using CoreGraphics;

namespace CoreAnimation
{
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
        public virtual CGPath ShadowPath { get; set; }
        public virtual CGImage Contents { get; set; }
        public virtual string ContentsGravity { get; set; }
        public virtual nfloat ContentsScale { get; set; } = 1;
        public virtual nfloat ZPosition { get; set; }
        public virtual CATransform3D Transform { get; set; } = CATransform3D.Identity;
        public virtual CGAffineTransform AffineTransform { get; set; } = CGAffineTransform.MakeIdentity();
        public virtual CALayer Mask { get; set; }
        public virtual string Name { get; set; }
        public virtual CALayer SuperLayer { get; private set; }
        public virtual CALayer[] Sublayers { get => _sublayers.ToArray(); set { foreach (var l in _sublayers.ToArray()) l.RemoveFromSuperLayer(); foreach (var l in value ?? new CALayer[0]) AddSublayer(l); } }
        public virtual void AddSublayer(CALayer layer) { layer.RemoveFromSuperLayer(); _sublayers.Add(layer); layer.SuperLayer = this; }
        public virtual void InsertSublayer(CALayer layer, int index) { layer.RemoveFromSuperLayer(); _sublayers.Insert(Math.Min(index, _sublayers.Count), layer); layer.SuperLayer = this; }
        public virtual void InsertSublayerBelow(CALayer layer, CALayer sibling) => InsertSublayer(layer, Math.Max(0, _sublayers.IndexOf(sibling)));
        public virtual void InsertSublayerAbove(CALayer layer, CALayer sibling) => InsertSublayer(layer, _sublayers.IndexOf(sibling) + 1);
        public virtual void RemoveFromSuperLayer() { SuperLayer?._sublayers.Remove(this); SuperLayer = null; }
        public virtual void AddAnimation(CAAnimation animation, string key) { _animations[key ?? Guid.NewGuid().ToString()] = animation; animation.Finish(); }
        public virtual void RemoveAnimation(string key) => _animations.Remove(key);
        public virtual void RemoveAllAnimations() => _animations.Clear();
        public virtual CAAnimation AnimationForKey(string key) => key != null && _animations.TryGetValue(key, out var a) ? a : null;
        public virtual string[] AnimationKeys => _animations.Keys.ToArray();
        public virtual void SetNeedsDisplay() { }
        public virtual void SetNeedsLayout() { }
        public virtual void LayoutIfNeeded() { }
        public virtual void DrawInContext(CGContext ctx) { }
    }
}
