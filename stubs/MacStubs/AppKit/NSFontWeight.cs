// Stands in for Xamarin.Mac AppKit.NSFontWeight, AppKit (macOS UI framework).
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
    public static class NSFontWeight
    {
    public static nfloat UltraLight => -0.8f;
    public static nfloat Thin => -0.6f;
    public static nfloat Light => -0.4f;
    public static nfloat Regular => 0;
    public static nfloat Medium => 0.23f;
    public static nfloat Semibold => 0.3f;
    public static nfloat Bold => 0.4f;
    public static nfloat Heavy => 0.56f;
    public static nfloat Black => 0.62f;
    }
}
