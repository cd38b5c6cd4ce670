// Stands in for Xamarin.Mac CoreImage.CIContext, CoreImage (macOS image filters).
using System;
using Foundation;
using CoreGraphics;

namespace CoreImage
{
    public class CIContext : NSObject
    {
        public static CIContext Create() => new CIContext();
        public static CIContext FromOptions(CIContextOptions options) => new CIContext();
        public virtual CGImage CreateCGImage(CIImage image, CGRect fromRect) => new CGImage((int)fromRect.Width, (int)fromRect.Height);
    }
}
