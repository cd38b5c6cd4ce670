// Stands in for Xamarin.Mac CoreGraphics.CGConstantColor, CoreGraphics (macOS 2D graphics).
using System;
using Foundation;

namespace CoreGraphics
{
    public static class CGConstantColor
    {
        public static readonly NSString Black = new NSString("kCGColorBlack");
        public static readonly NSString White = new NSString("kCGColorWhite");
        public static readonly NSString Clear = new NSString("kCGColorClear");

    }
}
