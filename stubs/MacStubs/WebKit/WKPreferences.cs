// Stands in for Xamarin.Mac WebKit.WKPreferences, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WKPreferences : NSObject
    {
        public virtual bool JavaScriptEnabled { get; set; } = true;
    }
}
