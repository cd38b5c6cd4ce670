// Stands in for Xamarin.Mac CoreFoundation.CFRunLoop, CoreFoundation (macOS): the main run loop only, whose work NSApplication.Run drains.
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

namespace CoreFoundation
{
    public class CFRunLoop
    {
    public static CFRunLoop Main { get; } = new CFRunLoop();
    public static CFRunLoop Current => Main;
    public static readonly NSString ModeDefault = new NSString("kCFRunLoopDefaultMode");
    public static readonly NSString ModeCommon = new NSString("kCFRunLoopCommonModes");
    public void Run() { }
    public void Stop() { }
    }
}
