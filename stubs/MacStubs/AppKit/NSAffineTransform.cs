// Stands in for Xamarin.Mac AppKit.NSAffineTransform, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSAffineTransform : NSObject
    {
        public NSAffineTransform() { }
        public virtual void Translate(nfloat deltaX, nfloat deltaY) { }
        public virtual void RotateByDegrees(nfloat angle) { }
        public virtual void Scale(nfloat scale) { }
        public virtual void Concat() { }
    }
}
