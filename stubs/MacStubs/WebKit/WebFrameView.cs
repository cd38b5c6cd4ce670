// Stands in for Xamarin.Mac WebKit.WebFrameView, WebKit (macOS web view).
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
    public class WebFrameView : NSView
    {
    internal WebFrameView(WebView webView) { DocumentView = new NSView(); var scroll = new NSScrollView { DocumentView = DocumentView }; AddSubview(scroll); }
    public virtual NSView DocumentView { get; }
    public virtual bool AllowsScrolling { get; set; } = true;
    }
}
