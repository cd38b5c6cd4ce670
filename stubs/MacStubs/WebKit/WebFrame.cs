// Stands in for Xamarin.Mac WebKit.WebFrame, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WebFrame : NSObject
    {
        internal WebFrame(WebView webView) { WebView = webView; FrameView = new WebFrameView(webView); }
        public virtual WebView WebView { get; }
        public virtual WebFrameView FrameView { get; }
        public virtual string Name => "";
        public virtual void LoadRequest(NSUrlRequest request) => WebView.Load(this, request);
        /// <summary>
        /// An empty body here; WebKit loads the given HTML into this frame.
        /// </summary>
        public virtual void LoadHtmlString(string htmlString, NSUrl baseUrl) { }
        public virtual void StopLoading() => WebView.StopLoading(null);
        public virtual void Reload() => WebView.Reload(null);
    }
}
