// Stands in for Xamarin.Mac MediaLibrary.MLMediaObject, MediaLibrary (macOS Photos library).
using System;
using Foundation;

namespace MediaLibrary
{
    public class MLMediaObject : NSObject
    {
        public virtual string Identifier { get; internal set; }
        public virtual string Name { get; internal set; }
        public virtual NSUrl Url { get; internal set; }
        public virtual NSUrl OriginalUrl { get; internal set; }
        public virtual NSUrl ThumbnailUrl { get; internal set; }
        public virtual MLMediaType MediaType { get; internal set; }
        public virtual nuint FileSize { get; internal set; }
        public virtual NSDictionary Attributes { get; } = new NSDictionary();
    }
}
