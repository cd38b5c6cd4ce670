// Stands in for Xamarin.Mac AppKit.NSLayoutRelation, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSLayoutRelation : long
    {
        LessThanOrEqual = -1,
        Equal = 0,
        GreaterThanOrEqual = 1,
    }
}
