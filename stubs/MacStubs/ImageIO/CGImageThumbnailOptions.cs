// Stands in for Xamarin.Mac ImageIO.CGImageThumbnailOptions, ImageIO (macOS image files).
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
    public class CGImageThumbnailOptions : CGImageOptions
    {
    public int? MaxPixelSize { get; set; }
    public bool CreateThumbnailFromImageIfAbsent { get; set; }
    public bool CreateThumbnailFromImageAlways { get; set; }
    public bool CreateThumbnailWithTransform { get; set; }
    }
}
