// Stands in for Xamarin.Mac AppKit.NSSplitView, AppKit (macOS UI framework).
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
    public class NSSplitView : NSView
    {
    public NSSplitView() { }
    public NSSplitView(CGRect frameRect) : base(frameRect) { }
    protected internal NSSplitView(NativeHandle handle) : base(handle) { }
    public virtual bool IsVertical { get; set; }
    public virtual NSSplitViewDividerStyle DividerStyle { get; set; }
    public virtual nfloat DividerThickness => DividerStyle == NSSplitViewDividerStyle.Thick ? 9 : 1;
    public virtual NSColor DividerColor { get; set; }
    public virtual INSSplitViewDelegate Delegate { get; set; }
    public virtual NSView[] ArrangedSubviews => Subviews;
    public virtual void AddArrangedSubview(NSView view) => AddSubview(view);
    public virtual void AdjustSubviews() { }
    public virtual void SetPositionOfDivider(nfloat position, nint dividerIndex) { }
    public virtual bool IsSubviewCollapsed(NSView subview) => subview.Hidden;
    public virtual void SetHoldingPriority(float priority, nint subviewIndex) { }
    }
}
