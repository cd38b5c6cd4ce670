// Stands in for Xamarin.Mac MediaLibrary.MLMediaType, MediaLibrary (macOS Photos library).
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
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace MediaLibrary
{
    [Flags]
    public enum MLMediaType : ulong
    {
        Audio = 1,
        Image = 2,
        Movie = 4,
    }
}
