// Stands in for Xamarin.Mac AppKit.NSTableViewStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTableViewStyle : long
    {
        Automatic = 0,
        FullWidth = 1,
        Inset = 2,
        SourceList = 3,
        Plain = 4,
    }
}
