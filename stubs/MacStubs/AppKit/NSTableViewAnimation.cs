// Stands in for Xamarin.Mac AppKit.NSTableViewAnimation, AppKit (macOS UI framework).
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
    public enum NSTableViewAnimation : ulong
    {
        None = 0,
        Fade = 1,
        Gap = 2,
        SlideUp = 16,
        SlideDown = 32,
        SlideLeft = 48,
        SlideRight = 64,
    }
}
