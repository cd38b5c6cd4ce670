// Stands in for Xamarin.Mac AppKit.NSImageRep, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSImageRep : NSObject
    {
        public virtual CGSize Size { get; set; }
        public virtual nint PixelsWide { get; set; }
        public virtual nint PixelsHigh { get; set; }
        public virtual bool DrawInRect(CGRect rect) => true;
        public virtual bool Draw() => true;
    }
}
