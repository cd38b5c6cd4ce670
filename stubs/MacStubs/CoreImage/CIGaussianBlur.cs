// Stands in for Xamarin.Mac CoreImage.CIGaussianBlur, CoreImage (macOS image filters).
using System;

namespace CoreImage
{
    public class CIGaussianBlur : CIFilter
    {
        public CIGaussianBlur() : base("CIGaussianBlur") { }
        public virtual float Radius { get; set; } = 10;
    }
}
