// Stands in for Xamarin.Mac AppKit.NSCIImageRep, AppKit (macOS UI framework).
using System;
using CoreGraphics;
using CoreImage;

namespace AppKit
{
    public class NSCIImageRep : NSImageRep
    {
        public static NSCIImageRep FromCIImage(CIImage image) => new NSCIImageRep { Size = image?.Extent.Size ?? CGSize.Empty };
    }
}
