// Stands in for Xamarin.Mac AppKit.NSStackViewDistribution, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public enum NSStackViewDistribution : long
    {
        GravityAreas = -1,
        Fill = 0,
        FillEqually = 1,
        FillProportionally = 2,
        EqualSpacing = 3,
        EqualCentering = 4,
    }
}
