// Stands in for Xamarin.Mac AppKit.NSStatusBar, AppKit (macOS UI framework): keeps its status items.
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
    public class NSStatusBar : NSObject
    {
    readonly List<NSStatusItem> _items = new List<NSStatusItem>();
    public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();
    public virtual NSStatusItem CreateStatusItem(nfloat length) { var item = new NSStatusItem { Length = length }; _items.Add(item); return item; }
    public virtual NSStatusItem CreateStatusItem(NSStatusItemLength length) => CreateStatusItem((nfloat)(int)length);
    public virtual void RemoveStatusItem(NSStatusItem item) => _items.Remove(item);
    public virtual nfloat Thickness => 22;
    }
}
