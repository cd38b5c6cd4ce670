// Stands in for Xamarin.Mac WebKit.WKNavigationDelegate, WebKit (macOS web view).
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
