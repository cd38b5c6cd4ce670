// Stands in for Xamarin.Mac AppKit.NSGraphicsContext, AppKit (macOS UI framework): there is no drawing context here: CurrentContext is null unless a caller sets one.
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
    public class NSGraphicsContext : NSObject
    {
    public static NSGraphicsContext CurrentContext { get; set; }
    public static void GlobalSaveGraphicsState() { }
    public static void GlobalRestoreGraphicsState() { }
    public virtual CGContext CGContext { get; } = new CGContext();
    public virtual CGContext GraphicsPort => CGContext;
    public virtual bool ShouldAntialias { get; set; } = true;
    public virtual NSCompositingOperation CompositingOperation { get; set; }
    public virtual void SaveGraphicsState() { }
    public virtual void RestoreGraphicsState() { }
    public virtual void FlushGraphics() { }
    }
}
