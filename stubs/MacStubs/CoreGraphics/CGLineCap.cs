// Stands in for Xamarin.Mac CoreGraphics.CGLineCap, CoreGraphics (macOS 2D graphics).
using System;

namespace CoreGraphics
{
    public enum CGLineCap
    {
        Butt,
        Round,
        Square,
    }
}
