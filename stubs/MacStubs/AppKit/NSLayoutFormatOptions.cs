// Stands in for Xamarin.Mac AppKit.NSLayoutFormatOptions, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSLayoutFormatOptions : ulong
    {
        None = 0,
        AlignAllLeft = 2,
        AlignAllRight = 4,
        AlignAllTop = 8,
        AlignAllBottom = 16,
        AlignAllLeading = 32,
        AlignAllTrailing = 64,
        AlignAllCenterX = 512,
        AlignAllCenterY = 1024,
    }
}
