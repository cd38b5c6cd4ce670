// Stands in for Xamarin.Mac AppKit.NSCellImagePosition, AppKit (macOS UI framework).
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
    public enum NSCellImagePosition : ulong
    {
        NoImage = 0,
        ImageOnly = 1,
        ImageLeft = 2,
        ImageRight = 3,
        ImageBelow = 4,
        ImageAbove = 5,
        ImageOverlaps = 6,
        ImageLeading = 7,
        ImageTrailing = 8,
    }
}
