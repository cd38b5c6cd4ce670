// Stands in for Xamarin.Mac ImageIO.CGImageOptions, ImageIO (macOS image files).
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
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace ImageIO
{
    public class CGImageOptions
    {
    public bool ShouldCache { get; set; }
    public bool ShouldAllowFloat { get; set; }
    }
}
