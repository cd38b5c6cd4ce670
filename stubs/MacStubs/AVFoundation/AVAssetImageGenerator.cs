// Stands in for Xamarin.Mac AVFoundation.AVAssetImageGenerator, AVFoundation (macOS media): no video is decoded here: frames come back as null with an error.
using System;
using Foundation;
using CoreGraphics;

namespace AVFoundation
{
    public class AVAssetImageGenerator : NSObject
    {
        public AVAssetImageGenerator(AVAsset asset) { Asset = asset; }
        public virtual AVAsset Asset { get; }
        public virtual bool AppliesPreferredTrackTransform { get; set; }
        public virtual CGSize MaximumSize { get; set; }
        public virtual CoreMedia.CMTime RequestedTimeToleranceBefore { get; set; }
        public virtual CoreMedia.CMTime RequestedTimeToleranceAfter { get; set; }
        public virtual CGImage CopyCGImageAtTime(CoreMedia.CMTime requestedTime, out CoreMedia.CMTime actualTime, out NSError outError)
        {
            actualTime = requestedTime;
            outError = new NSError(new NSString("AVFoundationErrorDomain"), -11800, new NSDictionary("NSLocalizedDescription", "no video decoder on this machine"));
            return null;
        }
    }
}
