// Stands in for Xamarin.Mac CoreServices.FSEventStreamCreateFlags, CoreServices (macOS file events).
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
using CoreAnimation;
using WebKit;
using CoreImage;
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace CoreServices
{
    [Flags]
    public enum FSEventStreamCreateFlags : uint
    {
        None = 0,
        UseCFTypes = 1,
        NoDefer = 2,
        WatchRoot = 4,
        IgnoreSelf = 8,
        FileEvents = 16,
    }
}
