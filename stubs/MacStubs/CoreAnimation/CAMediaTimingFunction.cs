// Stands in for Xamarin.Mac CoreAnimation.CAMediaTimingFunction, CoreAnimation (macOS layers).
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

namespace CoreAnimation
{
    public class CAMediaTimingFunction : NSObject
    {
    public static readonly NSString Linear = new NSString("linear");
    public static readonly NSString EaseIn = new NSString("easeIn");
    public static readonly NSString EaseOut = new NSString("easeOut");
    public static readonly NSString EaseInEaseOut = new NSString("easeInEaseOut");
    public static readonly NSString Default = new NSString("default");
    CAMediaTimingFunction(string name) { Name = name; }
    public static CAMediaTimingFunction FromName(NSString name) => new CAMediaTimingFunction(name);
    internal string Name { get; }
    }
}
