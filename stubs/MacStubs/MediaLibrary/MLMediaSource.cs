// Stands in for Xamarin.Mac MediaLibrary.MLMediaSource, MediaLibrary (macOS Photos library).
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
    public class MLMediaSource : NSObject
    {
    public static readonly NSString MediaSourcePhotosIdentifier = new NSString("com.apple.Photos");
    public static readonly NSString MediaSourceiPhotoIdentifier = new NSString("com.apple.iPhoto");
    public virtual string MediaSourceIdentifier { get; internal set; }
    public virtual NSDictionary<NSString, NSObject> Attributes { get; } = new NSDictionary<NSString, NSObject>();
    public virtual MLMediaGroup RootMediaGroup { get; internal set; }
    public virtual MLMediaType MediaType { get; internal set; }
    }
}
