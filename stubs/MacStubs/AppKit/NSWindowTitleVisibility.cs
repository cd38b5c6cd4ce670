// Stands in for Xamarin.Mac AppKit.NSWindowTitleVisibility, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSWindowTitleVisibility : long
    {
        Visible = 0,
        Hidden = 1,
    }
}
