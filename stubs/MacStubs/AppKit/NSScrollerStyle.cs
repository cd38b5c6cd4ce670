// Stands in for Xamarin.Mac AppKit.NSScrollerStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSScrollerStyle : long
    {
        Legacy = 0,
        Overlay = 1,
    }
}
