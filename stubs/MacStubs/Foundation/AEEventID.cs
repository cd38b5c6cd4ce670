// Stands in for Xamarin.Mac Foundation.AEEventID, Foundation (macOS base framework).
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
    public enum AEEventID : uint
    {
        OpenApplication = 1868656752,
        ReopenApplication = 1918988400,
        OpenDocuments = 1868853091,
        QuitApplication = 1903520116,
        GetUrl = 1196773964,
    }
}
