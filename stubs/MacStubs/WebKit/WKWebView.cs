// Stands in for Xamarin.Mac WebKit.WKWebView, WebKit (macOS web view): a page load tells the navigation delegate it started and finished; nothing is fetched or rendered.
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace WebKit
{
    public class WKWebView : NSView
    {
        public WKWebView() { }
        public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame) { Configuration = configuration; }
        public WKWebView(NSCoder coder) : base(coder) { }
        protected internal WKWebView(NativeHandle handle) : base(handle) { }
        public virtual WKWebViewConfiguration Configuration { get; } = new WKWebViewConfiguration();
        public virtual IWKNavigationDelegate NavigationDelegate { get; set; }
        public virtual NSUrl Url { get; private set; }
        public virtual string Title { get; private set; }
        public virtual bool IsLoading { get; private set; }
        public virtual string CustomUserAgent { get; set; }
        public virtual WKNavigation LoadRequest(NSUrlRequest request)
        {
            Url = request?.Url;
            var navigation = new WKNavigation();
            var d = NavigationDelegate as WKNavigationDelegate;
            d?.DidStartProvisionalNavigation(this, navigation);
            MainThreadQueue.Post(() => { d?.DidCommitNavigation(this, navigation); d?.DidFinishNavigation(this, navigation); });
            return navigation;
        }
        public virtual WKNavigation LoadHtmlString(string htmlString, NSUrl baseUrl) => LoadRequest(new NSUrlRequest(baseUrl ?? new NSUrl("about:blank")));
        public virtual WKNavigation LoadFileUrl(NSUrl url, NSUrl readAccessUrl) => LoadRequest(new NSUrlRequest(url));
        public virtual WKNavigation Reload() => Url == null ? null : LoadRequest(new NSUrlRequest(Url));
        public virtual void StopLoading() => IsLoading = false;
        public virtual void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler) => completionHandler?.Invoke(null, null);
    }
}
