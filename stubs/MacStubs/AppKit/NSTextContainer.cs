// Stands in for Xamarin.Mac AppKit.NSTextContainer, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSTextContainer : NSObject
    {
        public virtual CGSize Size { get; set; }
        public virtual bool WidthTracksTextView { get; set; } = true;
        public virtual bool HeightTracksTextView { get; set; }
        public virtual nfloat LineFragmentPadding { get; set; } = 5;
    }
}
