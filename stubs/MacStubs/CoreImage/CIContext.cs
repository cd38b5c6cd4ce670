// Stands in for Xamarin.Mac CoreImage.CIContext, CoreImage (macOS image filters).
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
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace CoreImage
{
    public class CIContext : NSObject
    {
    public static CIContext Create() => new CIContext();
    public static CIContext FromOptions(CIContextOptions options) => new CIContext();
    public virtual CGImage CreateCGImage(CIImage image, CGRect fromRect) => new CGImage((int)fromRect.Width, (int)fromRect.Height);
    }
}
