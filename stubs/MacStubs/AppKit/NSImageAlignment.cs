// Stands in for Xamarin.Mac AppKit.NSImageAlignment, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSImageAlignment : ulong
    {
        Center = 0,
        Top = 1,
        TopLeft = 2,
        TopRight = 3,
        Left = 4,
        Bottom = 5,
        BottomLeft = 6,
        BottomRight = 7,
        Right = 8,
        AlignCenter = 0,
    }
}
