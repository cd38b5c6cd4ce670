// Stands in for Xamarin.Mac WebKit.WKNavigationDelegate, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WKNavigationDelegate : NSObject, IWKNavigationDelegate
    {
        public WKNavigationDelegate() { }
        public virtual void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidCommitNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
        public virtual void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
    }
}
