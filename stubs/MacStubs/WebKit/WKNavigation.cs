// Stands in for Xamarin.Mac WebKit.WKNavigation, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WKNavigation : NSObject
    {
        public WKNavigation() { }
    }
}
