// Stands in for Xamarin.Mac AppKit.NSTableViewSelectionHighlightStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTableViewSelectionHighlightStyle : long
    {
        None = -1,
        Regular = 0,
        SourceList = 1,
    }
}
