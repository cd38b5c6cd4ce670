// Stands in for Xamarin.Mac AppKit.NSBorderType, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSBorderType : ulong
    {
        NoBorder = 0,
        LineBorder = 1,
        BezelBorder = 2,
        GrooveBorder = 3,
    }
}
