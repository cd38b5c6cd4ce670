// Stands in for Xamarin.Mac AppKit.NSRectEdge, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSRectEdge : ulong
    {
        MinXEdge = 0,
        MinYEdge = 1,
        MaxXEdge = 2,
        MaxYEdge = 3,
    }
}
