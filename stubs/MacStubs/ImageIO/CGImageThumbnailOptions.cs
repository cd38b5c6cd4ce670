// Stands in for Xamarin.Mac ImageIO.CGImageThumbnailOptions, ImageIO (macOS image files).
using System;

namespace ImageIO
{
    public class CGImageThumbnailOptions : CGImageOptions
    {
        public int? MaxPixelSize { get; set; }
        public bool CreateThumbnailFromImageIfAbsent { get; set; }
        public bool CreateThumbnailFromImageAlways { get; set; }
        public bool CreateThumbnailWithTransform { get; set; }
    }
}
