// Stands in for Xamarin.Mac AppKit.NSCellImagePosition, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSCellImagePosition : ulong
    {
        NoImage = 0,
        ImageOnly = 1,
        ImageLeft = 2,
        ImageRight = 3,
        ImageBelow = 4,
        ImageAbove = 5,
        ImageOverlaps = 6,
        ImageLeading = 7,
        ImageTrailing = 8,
    }
}
