// Stands in for Xamarin.Mac Foundation.NSUrlRequest, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url) { Url = url; }
        public NSUrlRequest(NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval) { Url = url; CachePolicy = cachePolicy; TimeoutInterval = timeoutInterval; }
        public NSUrl Url { get; }
        public NSUrlRequestCachePolicy CachePolicy { get; }
        public double TimeoutInterval { get; } = 60;
        public static NSUrlRequest FromUrl(NSUrl url) => new NSUrlRequest(url);
    }
}
