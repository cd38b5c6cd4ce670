// Stands in for Xamarin.Mac CoreImage.CIColorClamp, CoreImage (macOS image filters).
using System;

namespace CoreImage
{
    public class CIColorClamp : CIFilter
    {
        public CIColorClamp() : base("CIColorClamp") { }
        public virtual CIVector MinComponents { get; set; }
        public virtual CIVector MaxComponents { get; set; }
    }
}
