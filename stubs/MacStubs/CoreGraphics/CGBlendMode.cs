// Stands in for Xamarin.Mac CoreGraphics.CGBlendMode, CoreGraphics (macOS 2D graphics).
using System;

namespace CoreGraphics
{
    public enum CGBlendMode
    {
        Normal,
        Multiply,
        Screen,
        Overlay,
        Clear = 16,
        Copy = 17,
        SourceIn = 18,
        SourceOut = 19,
        SourceAtop = 20,
        DestinationOver = 21,
        DestinationIn = 22,
        DestinationOut = 23,
    }
}
