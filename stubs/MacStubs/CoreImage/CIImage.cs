// Stands in for Xamarin.Mac CoreImage.CIImage, CoreImage (macOS image filters): a size only.
using System;
using Foundation;
using CoreGraphics;

namespace CoreImage
{
    public class CIImage : NSObject
    {
        public CIImage(CGImage image) { Extent = new CGRect(0, 0, image?.Width ?? 0, image?.Height ?? 0); }
        CIImage(CGRect extent) { Extent = extent; }
        public static CIImage FromCGImage(CGImage image) => new CIImage(image);
        public static CIImage FromData(NSData data) => data == null ? null : new CIImage(new CGRect(0, 0, 32, 32));
        public static CIImage FromUrl(NSUrl url) => new CIImage(new CGRect(0, 0, 32, 32));
        public virtual CGRect Extent { get; }
        public virtual CIImage ImageByCroppingToRect(CGRect r) => new CIImage(r);
        public virtual CIImage ImageByApplyingTransform(CGAffineTransform matrix) => new CIImage(new CGRect(Extent.X, Extent.Y, Extent.Width * matrix.A, Extent.Height * matrix.D));
        public virtual CIImage CreateByFiltering(string filterName, NSDictionary inputParameters) => this;
        public static implicit operator CIImage(CGImage image) => image == null ? null : new CIImage(image);
    }
}
