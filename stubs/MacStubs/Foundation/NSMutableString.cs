// Stands in for Xamarin.Mac Foundation.NSMutableString, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSMutableString : NSString
    {
        public NSMutableString() { }
    }
}
