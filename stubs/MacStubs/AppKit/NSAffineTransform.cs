// Stands in for Xamarin.Mac AppKit.NSAffineTransform, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSAffineTransform : NSObject
    {
        public NSAffineTransform() { }
        public virtual void Concat() { }
    }
}
