// Stands in for Xamarin.Mac WebKit.WebView, WebKit (macOS web view): a page load asks the policy delegate, then fetches the page from the local server (CLOUDDRIVE_LOCAL_SERVER, the host as first path segment), raises the load events and follows a meta refresh; nothing is rendered.
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace WebKit
{
    public class WebView : NSView
    {
        public WebView() { MainFrame = new WebFrame(this); }
        public WebView(CGRect frame) : base(frame) { MainFrame = new WebFrame(this); }
        /// <summary>
        /// frameName and groupName are dropped here; WebKit gives them to the main frame and to the
        /// view's group.
        /// </summary>
        public WebView(CGRect frame, string frameName, string groupName) : this(frame) { }
        public WebView(NSCoder coder) : base(coder) { MainFrame = new WebFrame(this); }
        protected internal WebView(NativeHandle handle) : base(handle) { MainFrame = new WebFrame(this); }
        public virtual WebFrame MainFrame { get; }
        public virtual string MainFrameUrl { get; internal set; }
        public virtual string MainFrameTitle { get; internal set; }
        public virtual string CustomUserAgent { get; set; }
        public virtual bool DrawsBackground { get; set; } = true;
        public virtual bool IsLoading { get; internal set; }
        public virtual WebPolicyDelegate PolicyDelegate { get; set; }
        public virtual WebPreferences Preferences { get; set; } = new WebPreferences();
        public event EventHandler<WebFrameEventArgs> StartedProvisionalLoad;
        public event EventHandler<WebFrameEventArgs> CommitedLoad;
        public event EventHandler<WebFrameEventArgs> FinishedLoad;
        public event EventHandler<WebFrameErrorEventArgs> FailedLoadWithError;
        public event EventHandler<WebFrameErrorEventArgs> FailedProvisionalLoad;
        public event EventHandler<WebFrameTitleEventArgs> ReceivedTitle;
        public static void DecideUse(NSObject decisionToken) { if (decisionToken is WebPolicyDecision d) d.Use = true; }
        public static void DecideIgnore(NSObject decisionToken) { if (decisionToken is WebPolicyDecision d) d.Use = false; }
        /// <summary>
        /// Only clears the flag here: a fetch already started still finishes and raises its events,
        /// whereas WebKit cancels the load.
        /// </summary>
        public virtual void StopLoading(NSObject sender) => IsLoading = false;
        public virtual void Reload(NSObject sender) { if (MainFrameUrl != null) MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(MainFrameUrl))); }
        internal void Load(WebFrame frame, NSUrlRequest request)
        {
            var decision = new WebPolicyDecision();
            PolicyDelegate?.DecidePolicyForNavigation(this, new NSDictionary("WebActionOriginalURLKey", request.Url), request, frame, decision);
            if (!decision.Use) return;
            MainFrameUrl = request.Url?.AbsoluteString;
            IsLoading = true;
            StartedProvisionalLoad?.Invoke(this, new WebFrameEventArgs(frame));
            var userAgent = CustomUserAgent;
            System.Threading.Tasks.Task.Run(async () =>
            {
                string failure = null;
                string html = null;
                var server = Environment.GetEnvironmentVariable("CLOUDDRIVE_LOCAL_SERVER");
                var url = request.Url;
                if (string.IsNullOrEmpty(server)) failure = "No web pages are loaded without CLOUDDRIVE_LOCAL_SERVER.";
                else if (url?.Host == null) failure = "Bad URL: " + url;
                else
                {
                    try
                    {
                        using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                        if (userAgent != null) client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
                        var uri = (Uri)url;
                        var response = await client.GetAsync(server.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery);
                        // A non-success status fails the load here; WebKit would load and show the
                        // server's error page.
                        if (!response.IsSuccessStatusCode) failure = "HTTP " + (int)response.StatusCode;
                        else html = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception e) { failure = e.Message; }
                }
                MainThreadQueue.Post(() =>
                {
                    IsLoading = false;
                    if (failure != null)
                    {
                        // FailedLoadWithError is never raised here; every failure goes to
                        // FailedProvisionalLoad with one fixed code, while WebKit picks both by
                        // the failure.
                        FailedProvisionalLoad?.Invoke(this, new WebFrameErrorEventArgs(frame, new NSError(new NSString("NSURLErrorDomain"), -1004, new NSDictionary("NSLocalizedDescription", failure))));
                        return;
                    }
                    var title = System.Text.RegularExpressions.Regex.Match(html ?? "", "<title>(.*?)</title>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline).Groups[1].Value;
                    MainFrameTitle = title;
                    DidCreateJavaScriptContext?.Invoke(this, new WebFrameJavaScriptContextEventArgs(frame));
                    CommitedLoad?.Invoke(this, new WebFrameEventArgs(frame));
                    if (title.Length > 0) ReceivedTitle?.Invoke(this, new WebFrameTitleEventArgs(title, frame));
                    FinishedLoad?.Invoke(this, new WebFrameEventArgs(frame));
                    // A page that refreshes to another address loads that one next, asking the policy delegate again.
                    var refresh = System.Text.RegularExpressions.Regex.Match(html ?? "", "<meta\\s+http-equiv=\"refresh\"\\s+content=\"\\d+;\\s*url=([^\"]+)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (refresh.Success) frame.LoadRequest(new NSUrlRequest(new NSUrl(System.Net.WebUtility.HtmlDecode(refresh.Groups[1].Value))));
                });
            });
        }
        /// <summary>
        /// Ignored here; WebKit turns its back-forward list on or off.
        /// </summary>
        public virtual void SetMaintainsBackForwardList(bool flag) { }
        public event EventHandler<WebFrameJavaScriptContextEventArgs> DidCreateJavaScriptContext;
        public virtual WebScriptObject WindowScriptObject { get; } = new WebScriptObject();
    }
}
