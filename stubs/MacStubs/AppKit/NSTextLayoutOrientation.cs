// Stands in for Xamarin.Mac AppKit.NSTextLayoutOrientation, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTextLayoutOrientation : long
    {
        Horizontal = 0,
        Vertical = 1,
    }
}
