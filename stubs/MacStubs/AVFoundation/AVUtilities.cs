// Stands in for Xamarin.Mac AVFoundation.AVUtilities, AVFoundation (macOS media).
using System;
using System.Linq;
using CoreGraphics;

namespace AVFoundation
{
    public static class AVUtilities
    {
        /// <summary>The largest rectangle of the given aspect ratio centred in the rectangle.</summary>
        public static CGRect WithAspectRatio(this CGRect self, CGSize aspectRatio)
        {
            if (aspectRatio.Width <= 0 || aspectRatio.Height <= 0) return self;
            var scale = Math.Min((double)(self.Width / aspectRatio.Width), (double)(self.Height / aspectRatio.Height));
            var w = aspectRatio.Width * (nfloat)scale;
            var h = aspectRatio.Height * (nfloat)scale;
            return new CGRect(self.X + (self.Width - w) / 2, self.Y + (self.Height - h) / 2, w, h);
        }

    }
}
