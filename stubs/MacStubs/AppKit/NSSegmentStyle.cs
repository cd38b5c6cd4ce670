// Stands in for Xamarin.Mac AppKit.NSSegmentStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSSegmentStyle : long
    {
        Automatic = 0,
        Rounded = 1,
        TexturedRounded = 2,
        RoundRect = 3,
        TexturedSquare = 4,
        Capsule = 5,
        SmallSquare = 6,
        Separated = 8,
    }
}
