// Stands in for Xamarin.Mac AppKit.NSSplitViewDividerStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSSplitViewDividerStyle : long
    {
        Thick = 1,
        Thin = 2,
        PaneSplitter = 3,
    }
}
