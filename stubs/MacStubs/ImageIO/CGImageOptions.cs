// Stands in for Xamarin.Mac ImageIO.CGImageOptions, ImageIO (macOS image files).
using System;

namespace ImageIO
{
    public class CGImageOptions
    {
        public bool ShouldCache { get; set; }
        public bool ShouldAllowFloat { get; set; }
    }
}
