// Stands in for Xamarin.Mac AppKit.NSTextContainer, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSTextContainer : NSObject
    {
        public virtual CGSize Size { get; set; }
    }
}
