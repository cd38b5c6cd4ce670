// Stands in for Xamarin.Mac AppKit.NSCollectionViewScrollPosition, AppKit (macOS UI framework).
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
    public enum NSCollectionViewScrollPosition : ulong
    {
        None = 0,
        Top = 1,
        CenteredVertically = 2,
        Bottom = 4,
    }
}
