// Stands in for Xamarin.Mac AppKit.NSStackViewGravity, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSStackViewGravity : long
    {
        Top = 1,
        Leading = 1,
        Center = 2,
        Bottom = 3,
        Trailing = 3,
    }
}
