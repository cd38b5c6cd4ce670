// Stands in for Xamarin.Mac AppKit.NSLineCapStyle, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSLineCapStyle : ulong
    {
        Butt = 0,
        Round = 1,
        Square = 2,
    }
}
