// Stands in for Xamarin.Mac AppKit.NSTableViewAnimation, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTableViewAnimation : ulong
    {
        None = 0,
        Fade = 1,
        Gap = 2,
        SlideUp = 16,
        SlideDown = 32,
        SlideLeft = 48,
        SlideRight = 64,
    }
}
