// Stands in for Xamarin.Mac WebKit.WebPolicyDelegate, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WebPolicyDelegate : NSObject
    {
        public virtual void DecidePolicyForNavigation(WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken) => WebView.DecideUse(decisionToken);
        public virtual void DecidePolicyForNewWindow(WebView webView, NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken) => WebView.DecideIgnore(decisionToken);
        public virtual void DecidePolicyForMimeType(WebView webView, string mimeType, NSUrlRequest request, WebFrame frame, NSObject decisionToken) => WebView.DecideUse(decisionToken);
    }
}
