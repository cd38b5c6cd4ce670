// Stands in for Xamarin.Mac AppKit.NSTickMarkPosition, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSTickMarkPosition : ulong
    {
        Below = 0,
        Above = 1,
    }
}
