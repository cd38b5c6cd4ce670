// Stands in for Xamarin.Mac AppKit.NSImageFrameStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSImageFrameStyle : ulong
    {
        None = 0,
        Photo = 1,
        GrayBezel = 2,
        Groove = 3,
        Button = 4,
    }
}
