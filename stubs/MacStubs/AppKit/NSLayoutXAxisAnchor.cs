// Stands in for Xamarin.Mac AppKit.NSLayoutXAxisAnchor, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public class NSLayoutXAxisAnchor : NSLayoutAnchor<NSLayoutXAxisAnchor>
    {
        internal NSLayoutXAxisAnchor(NSView view, NSLayoutAttribute attribute) : base(view, attribute) { }
    }
}
