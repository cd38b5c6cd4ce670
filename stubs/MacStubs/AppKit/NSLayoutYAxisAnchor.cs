// Stands in for Xamarin.Mac AppKit.NSLayoutYAxisAnchor, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public class NSLayoutYAxisAnchor : NSLayoutAnchor<NSLayoutYAxisAnchor>
    {
        internal NSLayoutYAxisAnchor(NSView view, NSLayoutAttribute attribute) : base(view, attribute) { }
    }
}
