// Stands in for Xamarin.Mac AppKit.NSWindowButton, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSWindowButton : ulong
    {
        CloseButton = 0,
        MiniaturizeButton = 1,
        ZoomButton = 2,
        ToolbarButton = 3,
        DocumentIconButton = 4,
    }
}
