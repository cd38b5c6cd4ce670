// Stands in for Xamarin.Mac MediaLibrary.MLMediaObject, MediaLibrary (macOS Photos library).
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
    public class MLMediaObject : NSObject
    {
    public virtual string Identifier { get; internal set; }
    public virtual string Name { get; internal set; }
    public virtual NSUrl Url { get; internal set; }
    public virtual NSUrl OriginalUrl { get; internal set; }
    public virtual NSUrl ThumbnailUrl { get; internal set; }
    public virtual MLMediaType MediaType { get; internal set; }
    public virtual nuint FileSize { get; internal set; }
    public virtual NSDictionary Attributes { get; } = new NSDictionary();
    }
}
