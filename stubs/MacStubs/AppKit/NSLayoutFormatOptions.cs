// Stands in for Xamarin.Mac AppKit.NSLayoutFormatOptions, AppKit (macOS UI framework).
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
    [Flags]
    public enum NSLayoutFormatOptions : ulong
    {
        None = 0,
        AlignAllLeft = 2,
        AlignAllRight = 4,
        AlignAllTop = 8,
        AlignAllBottom = 16,
        AlignAllLeading = 32,
        AlignAllTrailing = 64,
        AlignAllCenterX = 512,
        AlignAllCenterY = 1024,
    }
}
