// Stands in for Xamarin.Mac AppKit.NSScreen, AppKit (macOS UI framework): one screen of 1920 by 1080 points.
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
    public class NSScreen : NSObject
    {
    public static NSScreen MainScreen { get; } = new NSScreen();
    public static NSScreen[] Screens => new[] { MainScreen };
    public CGRect Frame => new CGRect(0, 0, 1920, 1080);
    public CGRect VisibleFrame => new CGRect(0, 0, 1920, 1055);
    public nfloat BackingScaleFactor => 1;
    public NSDictionary DeviceDescription => new NSDictionary();
    }
}
