// Stands in for Xamarin.Mac CoreGraphics.CGImage, CoreGraphics (macOS 2D graphics): a size only; no pixels.
using System;

namespace CoreGraphics
{
    public class CGImage : IDisposable
    {
        public CGImage(int width, int height) { Width = width; Height = height; }
        public nint Width { get; }
        public nint Height { get; }
        public CGImage WithImageInRect(CGRect rect) => new CGImage((int)rect.Width, (int)rect.Height);
        public void Dispose() { }
    }
}
