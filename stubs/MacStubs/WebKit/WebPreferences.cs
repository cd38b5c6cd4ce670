// Stands in for Xamarin.Mac WebKit.WebPreferences, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WebPreferences : NSObject
    {
        public virtual bool JavaScriptEnabled { get; set; } = true;
        public virtual bool PlugInsEnabled { get; set; }
        public virtual bool JavaScriptCanOpenWindowsAutomatically { get; set; }
    }
}
