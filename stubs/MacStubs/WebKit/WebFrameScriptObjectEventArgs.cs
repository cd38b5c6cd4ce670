// Stands in for Xamarin.Mac WebKit.WebFrameScriptObjectEventArgs, WebKit (macOS web view).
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
    public class WebFrameScriptObjectEventArgs : EventArgs
    {
    public WebFrameScriptObjectEventArgs(WebFrame frame, WebScriptObject windowObject) { Frame = frame; WindowObject = windowObject; }
    public WebFrame Frame { get; }
    public WebScriptObject WindowObject { get; }
    }
}
