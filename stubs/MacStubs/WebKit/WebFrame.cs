// Stands in for Xamarin.Mac WebKit.WebFrame, WebKit (macOS web view).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using CoreFoundation;
using CoreAnimation;
using CoreImage;
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace WebKit
{
    public class WebFrame : NSObject
    {
    internal WebFrame(WebView webView) { WebView = webView; FrameView = new WebFrameView(webView); }
    public virtual WebView WebView { get; }
    public virtual WebFrameView FrameView { get; }
    public virtual string Name => "";
    public virtual void LoadRequest(NSUrlRequest request) => WebView.Load(this, request);
    public virtual void LoadHtmlString(string htmlString, NSUrl baseUrl) { }
    public virtual void StopLoading() => WebView.StopLoading(null);
    public virtual void Reload() => WebView.Reload(null);
    }
}
