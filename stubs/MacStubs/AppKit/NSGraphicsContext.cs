// Stands in for Xamarin.Mac AppKit.NSGraphicsContext, AppKit (macOS UI framework): there is no drawing context here: CurrentContext is null unless a caller sets one.
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSGraphicsContext : NSObject
    {
        public static NSGraphicsContext CurrentContext { get; set; }
        public static void GlobalSaveGraphicsState() { }
        public static void GlobalRestoreGraphicsState() { }
        public virtual CGContext CGContext { get; } = new CGContext();
        public virtual CGContext GraphicsPort => CGContext;
        public virtual bool ShouldAntialias { get; set; } = true;
        public virtual NSCompositingOperation CompositingOperation { get; set; }
        public virtual void SaveGraphicsState() { }
        public virtual void RestoreGraphicsState() { }
        public virtual void FlushGraphics() { }
    }
}
