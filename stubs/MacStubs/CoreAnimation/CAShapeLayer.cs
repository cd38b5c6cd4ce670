// Stands in for Xamarin.Mac CoreAnimation.CAShapeLayer, CoreAnimation (macOS layers).
using System;
using System.IO;
using Foundation;
using CoreGraphics;

namespace CoreAnimation
{
    public class CAShapeLayer : CALayer
    {
        public static readonly NSString CapButt = new NSString("butt");
        public static readonly NSString CapRound = new NSString("round");
        public static readonly NSString CapSquare = new NSString("square");
        public static readonly NSString JoinRound = new NSString("round");
        public static readonly NSString JoinMiter = new NSString("miter");
        public CAShapeLayer() { }
        public virtual CGPath Path { get; set; }
        public virtual CGColor FillColor { get; set; }
        public virtual CGColor StrokeColor { get; set; }
        public virtual nfloat LineWidth { get; set; } = 1;
        public virtual string LineCap { get; set; }
        public virtual string LineJoin { get; set; }
        public virtual nfloat StrokeStart { get; set; }
        public virtual nfloat StrokeEnd { get; set; } = 1;
        public virtual NSNumber[] LineDashPattern { get; set; }
        public virtual string FillRule { get; set; }
    }
}
