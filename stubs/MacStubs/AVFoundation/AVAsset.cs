// Stands in for Xamarin.Mac AVFoundation.AVAsset, AVFoundation (macOS media).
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
using MediaLibrary;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace AVFoundation
{
    public class AVAsset : NSObject
    {
    AVAsset(NSUrl url) { Url = url; }
    public static AVAsset FromUrl(NSUrl url) => new AVAsset(url);
    internal NSUrl Url { get; }
    public virtual CoreMedia.CMTime Duration => CoreMedia.CMTime.FromSeconds(0, 600);
    }
}
