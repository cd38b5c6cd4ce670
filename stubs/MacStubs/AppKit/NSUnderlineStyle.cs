// Stands in for Xamarin.Mac AppKit.NSUnderlineStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSUnderlineStyle : long
    {
        None = 0,
        Single = 1,
    }
}
