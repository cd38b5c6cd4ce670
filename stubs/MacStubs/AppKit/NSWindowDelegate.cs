// Stands in for Xamarin.Mac AppKit.NSWindowDelegate, AppKit (macOS UI framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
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
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace AppKit
{
    public class NSWindowDelegate : NSObject, INSWindowDelegate
    {
    public virtual bool WindowShouldClose(NSObject sender) => true;
    public virtual void WillClose(NSNotification notification) { }
    public virtual void DidResize(NSNotification notification) { }
    public virtual void DidBecomeKey(NSNotification notification) { }
    public virtual void DidResignKey(NSNotification notification) { }
    public virtual void DidMiniaturize(NSNotification notification) { }
    public virtual void DidDeminiaturize(NSNotification notification) { }
    public virtual void DidMove(NSNotification notification) { }
    public virtual CGSize WillResize(NSWindow sender, CGSize toFrameSize) => toFrameSize;
    }
}
