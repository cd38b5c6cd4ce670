// Stands in for Xamarin.Mac ObjCRuntime.INativeObject, ObjCRuntime (Xamarin.Mac Objective-C bridge).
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

namespace ObjCRuntime
{
    public interface INativeObject
    {
    NativeHandle Handle { get; }
    
    }
}
