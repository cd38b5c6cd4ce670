// Stands in for Xamarin.Mac AppKit.NSFontWeight, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public static class NSFontWeight
    {
        public static nfloat UltraLight => -0.8f;
        public static nfloat Thin => -0.6f;
        public static nfloat Light => -0.4f;
        public static nfloat Regular => 0;
        public static nfloat Medium => 0.23f;
        public static nfloat Semibold => 0.3f;
        public static nfloat Bold => 0.4f;
        public static nfloat Heavy => 0.56f;
        public static nfloat Black => 0.62f;
    }
}
