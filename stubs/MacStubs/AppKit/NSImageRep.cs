// Stands in for Xamarin.Mac AppKit.NSImageRep, AppKit (macOS UI framework).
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
    public class NSImageRep : NSObject
    {
    public virtual CGSize Size { get; set; }
    public virtual nint PixelsWide { get; set; }
    public virtual nint PixelsHigh { get; set; }
    public virtual bool DrawInRect(CGRect rect) => true;
    public virtual bool Draw() => true;
    }
}
