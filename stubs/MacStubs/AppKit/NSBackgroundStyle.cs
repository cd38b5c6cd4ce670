// Stands in for Xamarin.Mac AppKit.NSBackgroundStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSBackgroundStyle : long
    {
        Normal = 0,
        Emphasized = 1,
        Raised = 2,
        Lowered = 3,
    }
}
