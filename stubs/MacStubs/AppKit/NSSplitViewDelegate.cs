// Stands in for Xamarin.Mac AppKit.NSSplitViewDelegate, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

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
