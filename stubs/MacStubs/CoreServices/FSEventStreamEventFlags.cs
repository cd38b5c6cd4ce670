// Stands in for Xamarin.Mac CoreServices.FSEventStreamEventFlags, CoreServices (macOS file events).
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
    public enum FSEventStreamEventFlags : uint
    {
        None = 0,
        MustScanSubDirs = 1,
        UserDropped = 2,
        KernelDropped = 4,
        EventIdsWrapped = 8,
        HistoryDone = 16,
        RootChanged = 32,
        Mount = 64,
        Unmount = 128,
        ItemCreated = 256,
        ItemRemoved = 512,
        ItemInodeMetaMod = 1024,
        ItemRenamed = 2048,
        ItemModified = 4096,
        ItemFinderInfoMod = 8192,
        ItemChangeOwner = 16384,
        ItemXattrMod = 32768,
        ItemIsFile = 65536,
        ItemIsDir = 131072,
        ItemIsSymlink = 262144,
    }
}
