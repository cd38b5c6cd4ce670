// Stands in for Xamarin.Mac CoreGraphics.CGLineJoin, CoreGraphics (macOS 2D graphics).
using System;

namespace CoreGraphics
{
    public enum CGLineJoin
    {
        Miter,
        Round,
        Bevel,
    }
}
