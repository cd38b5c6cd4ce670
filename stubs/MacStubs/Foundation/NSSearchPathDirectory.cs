// Stands in for Xamarin.Mac Foundation.NSSearchPathDirectory, Foundation (macOS base framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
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

namespace Foundation
{
    public enum NSSearchPathDirectory : ulong
    {
        ApplicationDirectory = 1,
        LibraryDirectory = 5,
        UserDirectory = 7,
        DocumentationDirectory = 8,
        DocumentDirectory = 9,
        DesktopDirectory = 12,
        CachesDirectory = 13,
        ApplicationSupportDirectory = 14,
        DownloadsDirectory = 15,
        MoviesDirectory = 17,
        MusicDirectory = 18,
        PicturesDirectory = 19,
        SharedPublicDirectory = 21,
    }
}
