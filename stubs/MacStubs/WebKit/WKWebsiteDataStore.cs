// Stands in for Xamarin.Mac WebKit.WKWebsiteDataStore, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WKWebsiteDataStore : NSObject
    {
        public static WKWebsiteDataStore DefaultDataStore { get; } = new WKWebsiteDataStore();
        public static WKWebsiteDataStore NonPersistentDataStore => new WKWebsiteDataStore();
    }
}
