// Stands in for Xamarin.Mac CoreFoundation.CFString, CoreFoundation (macOS).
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
    public class CFString
    {
    public static string FromHandle(IntPtr handle) => Runtime.GetNSObject(handle)?.ToString();
    }
}
