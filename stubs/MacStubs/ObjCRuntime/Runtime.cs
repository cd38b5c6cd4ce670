// Stands in for Xamarin.Mac ObjCRuntime.Runtime, ObjCRuntime (Xamarin.Mac Objective-C bridge): objects are found by the handle the stand-in's NSObject hands out.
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

namespace ObjCRuntime
{
    public static class Runtime
    {
    public static NSObject GetNSObject(IntPtr handle) => NSObject.Lookup(handle);
    public static T GetNSObject<T>(IntPtr handle) where T : NSObject => NSObject.Lookup(handle) as T;
    }
}
