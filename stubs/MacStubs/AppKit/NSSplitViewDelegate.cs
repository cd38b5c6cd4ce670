// Stands in for Xamarin.Mac AppKit.NSSplitViewDelegate, AppKit (macOS UI framework).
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
    public class NSSplitViewDelegate : NSObject, INSSplitViewDelegate
    {
    public NSSplitViewDelegate() { }
    public virtual bool ShouldAdjustSize(NSSplitView splitView, NSView view) => true;
    public virtual bool CanCollapse(NSSplitView splitView, NSView subview) => false;
    public virtual bool ShouldHideDivider(NSSplitView splitView, nint dividerIndex) => false;
    public virtual CGRect GetEffectiveRect(NSSplitView splitView, CGRect proposedEffectiveRect, CGRect drawnRect, nint dividerIndex) => proposedEffectiveRect;
    public virtual void Resize(NSSplitView splitView, CGSize oldSize) { }
    public virtual nfloat SetMinCoordinateOfSubview(NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex) => proposedMinimumPosition;
    public virtual nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex) => proposedMaximumPosition;
    }
}
