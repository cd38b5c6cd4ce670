// Stands in for Xamarin.Mac CoreText.WebFrameJavaScriptContextEventArgs, CoreText (macOS text).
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
using WebKit;
using CoreImage;
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace CoreText
{
    public class WebFrameJavaScriptContextEventArgs : EventArgs
    {
    public WebFrameJavaScriptContextEventArgs(WebFrame forFrame) { ForFrame = forFrame; }
    public WebFrame ForFrame { get; }
    
    }
}
