// Stands in for Xamarin.Mac AppKit.NSTableHeaderView, AppKit (macOS UI framework).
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
    public class NSTableHeaderView : NSView
    {
    public NSTableHeaderView() { }
    public NSTableHeaderView(CGRect frameRect) : base(frameRect) { }
    protected internal NSTableHeaderView(NativeHandle handle) : base(handle) { }
    public virtual NSTableView TableView { get; set; }
    public virtual nint GetColumn(CGPoint point) => -1;
    public virtual CGRect GetHeaderRect(nint column) => CGRect.Empty;
    }
}
