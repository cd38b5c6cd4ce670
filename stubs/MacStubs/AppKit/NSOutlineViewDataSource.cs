// Stands in for Xamarin.Mac AppKit.NSOutlineViewDataSource, AppKit (macOS UI framework).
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
    public class NSOutlineViewDataSource : NSObject, INSOutlineViewDataSource
    {
    public NSOutlineViewDataSource() { }
    public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;
    public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;
    public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
    }
}
