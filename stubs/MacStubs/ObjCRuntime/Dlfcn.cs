// Stands in for Xamarin.Mac ObjCRuntime.Dlfcn, ObjCRuntime (Xamarin.Mac Objective-C bridge): no Apple library can be opened here, so every lookup answers null.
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
    public static class Dlfcn
    {
    public static IntPtr dlopen(string path, int mode) => IntPtr.Zero;
    public static string dlerror() => "dlopen: no macOS frameworks on this machine";
    public static IntPtr GetIntPtr(IntPtr handle, string symbol) => IntPtr.Zero;
    }
}
