// Stands in for Xamarin.Mac MediaLibrary.MLMediaSource, MediaLibrary (macOS Photos library).
using System;
using Foundation;

namespace MediaLibrary
{
    public class MLMediaSource : NSObject
    {
        public static readonly NSString MediaSourcePhotosIdentifier = new NSString("com.apple.Photos");
        public static readonly NSString MediaSourceiPhotoIdentifier = new NSString("com.apple.iPhoto");
        public virtual string MediaSourceIdentifier { get; internal set; }
        public virtual NSDictionary<NSString, NSObject> Attributes { get; } = new NSDictionary<NSString, NSObject>();
        public virtual MLMediaGroup RootMediaGroup { get; internal set; }
        public virtual MLMediaType MediaType { get; internal set; }
    }
}
