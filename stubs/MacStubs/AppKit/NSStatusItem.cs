// Stands in for Xamarin.Mac AppKit.NSStatusItem, AppKit (macOS UI framework).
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
    public class NSStatusItem : NSObject
    {
    internal NSStatusItem() { }
    public virtual nfloat Length { get; set; }
    public virtual NSStatusBarButton Button { get; } = new NSStatusBarButton();
    public virtual NSMenu Menu { get; set; }
    public virtual bool Visible { get; set; } = true;
    public virtual NSStatusBar StatusBar => NSStatusBar.SystemStatusBar;
    public virtual string Title { get => Button.Title; set => Button.Title = value; }
    public virtual NSImage Image { get => Button.Image; set => Button.Image = value; }
    public virtual string ToolTip { get => Button.ToolTip; set => Button.ToolTip = value; }
    public virtual bool HighlightMode { get; set; }
    public virtual NSView View { get; set; }
    }
}
