// Stands in for Xamarin.Mac CoreGraphics.CGPathDrawingMode, CoreGraphics (macOS 2D graphics).
using System;

namespace CoreGraphics
{
    public enum CGPathDrawingMode
    {
        Fill,
        EOFill,
        Stroke,
        FillStroke,
        EOFillStroke,
    }
}
