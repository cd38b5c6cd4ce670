// Stands in for Xamarin.Mac AppKit.NSTabViewType, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTabViewType : ulong
    {
        NSTopTabsBezelBorder = 0,
        NSNoTabsBezelBorder = 4,
        NSNoTabsLineBorder = 5,
        NSNoTabsNoBorder = 6,
    }
}
