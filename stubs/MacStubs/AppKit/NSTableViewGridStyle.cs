// Stands in for Xamarin.Mac AppKit.NSTableViewGridStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    [Flags]
    public enum NSTableViewGridStyle : ulong
    {
        None = 0,
        SolidVerticalLine = 1,
        SolidHorizontalLine = 2,
        DashedHorizontalGridLine = 8,
    }
}
