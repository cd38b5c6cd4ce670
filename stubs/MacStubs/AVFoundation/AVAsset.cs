// Stands in for Xamarin.Mac AVFoundation.AVAsset, AVFoundation (macOS media).
using System;
using Foundation;

namespace AVFoundation
{
    public class AVAsset : NSObject
    {
        AVAsset(NSUrl url) { Url = url; }
        public static AVAsset FromUrl(NSUrl url) => new AVAsset(url);
        internal NSUrl Url { get; }
        public virtual CoreMedia.CMTime Duration => CoreMedia.CMTime.FromSeconds(0, 600);
    }
}
