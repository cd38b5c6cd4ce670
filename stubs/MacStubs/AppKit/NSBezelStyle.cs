// Stands in for Xamarin.Mac AppKit.NSBezelStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSBezelStyle : ulong
    {
        Rounded = 1,
        RegularSquare = 2,
        ShadowlessSquare = 6,
        SmallSquare = 10,
        Inline = 15,
    }
}
