// Stands in for Xamarin.Mac AppKit.NSGraphicsContext, AppKit (macOS UI framework): no pixels are drawn: CurrentContext is the thread's context, null unless a caller or an image's LockFocus sets one.
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSGraphicsContext : NSObject
    {
        [ThreadStatic] static NSGraphicsContext _current;
        public static NSGraphicsContext CurrentContext { get => _current; set => _current = value; }
        public virtual CGContext CGContext { get; } = new CGContext();
        public virtual NSCompositingOperation CompositingOperation { get; set; }
        public virtual void SaveGraphicsState() { }
        public virtual void RestoreGraphicsState() { }
    }
}
