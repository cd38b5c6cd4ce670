// Stands in for Xamarin.Mac CoreImage.CIColorInvert, CoreImage (macOS image filters).
using System;

namespace CoreImage
{
    public class CIColorInvert : CIFilter
    {
        public CIColorInvert() : base("CIColorInvert") { }
    }
}
