// Stands in for Xamarin.Mac ObjCRuntime.NMath, ObjCRuntime (Xamarin.Mac Objective-C bridge).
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
    public static class NMath
    {
    public static nfloat Ceiling(nfloat value) => (nfloat)Math.Ceiling((double)value);
    public static nfloat Floor(nfloat value) => (nfloat)Math.Floor((double)value);
    public static nfloat Round(nfloat value) => (nfloat)Math.Round((double)value);
    public static nfloat Max(nfloat a, nfloat b) => a > b ? a : b;
    public static nfloat Min(nfloat a, nfloat b) => a < b ? a : b;
    }
}
