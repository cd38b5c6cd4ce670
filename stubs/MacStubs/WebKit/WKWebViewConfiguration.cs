// Stands in for Xamarin.Mac WebKit.WKWebViewConfiguration, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WKWebViewConfiguration : NSObject
    {
        public WKWebViewConfiguration() { }
        public virtual WKPreferences Preferences { get; set; } = new WKPreferences();
        public virtual WKWebsiteDataStore WebsiteDataStore { get; set; } = WKWebsiteDataStore.DefaultDataStore;
    }
}
