// Stands in for Xamarin.Mac WebKit.WebFrameView, WebKit (macOS web view).
using System;
using AppKit;

namespace WebKit
{
    public class WebFrameView : NSView
    {
        internal WebFrameView(WebView webView) { DocumentView = new NSView(); var scroll = new NSScrollView { DocumentView = DocumentView }; AddSubview(scroll); }
        public virtual NSView DocumentView { get; }
        public virtual bool AllowsScrolling { get; set; } = true;
    }
}
