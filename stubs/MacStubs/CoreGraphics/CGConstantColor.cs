// Stands in for Xamarin.Mac CoreGraphics.CGConstantColor, CoreGraphics (macOS 2D graphics).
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

namespace CoreGraphics
{
    public static class CGConstantColor
    {
    public static readonly NSString Black = new NSString("kCGColorBlack");
    public static readonly NSString White = new NSString("kCGColorWhite");
    public static readonly NSString Clear = new NSString("kCGColorClear");
    
    }
}
