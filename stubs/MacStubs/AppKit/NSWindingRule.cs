// Stands in for Xamarin.Mac AppKit.NSWindingRule, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSWindingRule : ulong
    {
        NonZero = 0,
        EvenOdd = 1,
    }
}
