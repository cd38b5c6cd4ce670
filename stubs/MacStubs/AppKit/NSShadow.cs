// Stands in for Xamarin.Mac AppKit.NSShadow, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSShadow : NSObject
    {
        public NSShadow() { }
        public virtual CGSize ShadowOffset { get; set; }
        public virtual nfloat ShadowBlurRadius { get; set; }
        public virtual NSColor ShadowColor { get; set; }
        public virtual void Set() { }
    }
}
