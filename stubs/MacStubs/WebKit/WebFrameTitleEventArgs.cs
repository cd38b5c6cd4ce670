// Stands in for Xamarin.Mac WebKit.WebFrameTitleEventArgs, WebKit (macOS web view).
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
    public class WebFrameTitleEventArgs : EventArgs
    {
    public WebFrameTitleEventArgs(string title, WebFrame forFrame) { Title = title; ForFrame = forFrame; }
    public string Title { get; }
    public WebFrame ForFrame { get; }
    }
}
