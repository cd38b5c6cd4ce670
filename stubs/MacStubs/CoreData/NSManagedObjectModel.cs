// Stands in for Xamarin.Mac CoreData.NSManagedObjectModel, CoreData (macOS object store).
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
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace CoreData
{
    public class NSManagedObjectModel : NSObject
    {
    public NSManagedObjectModel() { }
    public NSManagedObjectModel(NSUrl url) { Url = url; }
    internal NSUrl Url { get; }
    }
}
