// Stands in for Xamarin.Mac CoreGraphics.CGImage, CoreGraphics (macOS 2D graphics): a size only; no pixels.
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

namespace CoreGraphics
{
    public class CGImage : IDisposable
    {
    public CGImage(int width, int height) { Width = width; Height = height; }
    public nint Width { get; }
    public nint Height { get; }
    public CGImage WithImageInRect(CGRect rect) => new CGImage((int)rect.Width, (int)rect.Height);
    public void Dispose() { }
    }
}
