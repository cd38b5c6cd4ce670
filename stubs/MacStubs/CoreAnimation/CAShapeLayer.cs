// Stands in for Xamarin.Mac CoreAnimation.CAShapeLayer, CoreAnimation (macOS layers).
using System;
using System.IO;
using Foundation;
using CoreGraphics;

namespace CoreAnimation
{
    /// <summary>
    /// Stores path and stroke settings; unlike Core Animation, it renders nothing.
    /// </summary>
    public class CAShapeLayer : CALayer
    {
        public static readonly NSString CapButt = new NSString("butt");
        public CAShapeLayer() { }
        public virtual CGPath Path { get; set; }
        public virtual CGColor FillColor { get; set; }
        public virtual CGColor StrokeColor { get; set; }
        public virtual nfloat LineWidth { get; set; } = 1;
        public virtual string LineCap { get; set; }
        public virtual nfloat StrokeStart { get; set; }
        public virtual nfloat StrokeEnd { get; set; } = 1;
    }
}
