// Stands in for Xamarin.Mac AppKit.NSTableViewColumnAutoresizingStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTableViewColumnAutoresizingStyle : ulong
    {
        None = 0,
        Uniform = 1,
        Sequential = 2,
    }
}
