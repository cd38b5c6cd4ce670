// Stands in for Xamarin.Mac AppKit.NSTableColumnResizing, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSTableColumnResizing : ulong
    {
        None = 0,
        Autoresizing = 1,
        UserResizingMask = 2,
    }
}
