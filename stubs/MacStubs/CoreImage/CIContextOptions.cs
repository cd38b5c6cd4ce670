// Stands in for Xamarin.Mac CoreImage.CIContextOptions, CoreImage (macOS image filters).
using System;

namespace CoreImage
{
    public class CIContextOptions
    {
        public bool? UseSoftwareRenderer { get; set; }
    }
}
