// Stands in for Xamarin.Mac Foundation.NSCoder, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSCoder : NSObject
    {
        public NSCoder() { }
    }
}
