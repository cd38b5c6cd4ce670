// Stands in for Xamarin.Mac AppKit.NSLineJoinStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSLineJoinStyle : ulong
    {
        Miter = 0,
        Round = 1,
        Bevel = 2,
    }
}
