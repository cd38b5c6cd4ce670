// Stands in for Xamarin.Mac AppKit.NSTableCellView, AppKit (macOS UI framework).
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
    public class NSTableCellView : NSView
    {
    public NSTableCellView() { }
    public NSTableCellView(CGRect frameRect) : base(frameRect) { }
    protected internal NSTableCellView(NativeHandle handle) : base(handle) { }
    public NSTableCellView(NSCoder coder) : base(coder) { }
    public virtual NSTextField TextField { get; set; }
    public virtual NSImageView ImageView { get; set; }
    public virtual NSObject ObjectValue { get; set; }
    public virtual NSBackgroundStyle BackgroundStyle { get; set; }
    }
}
