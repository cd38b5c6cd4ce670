// Stands in for Xamarin.Mac AppKit.NSSplitView, AppKit (macOS UI framework).
using System;
using ObjCRuntime;
using CoreGraphics;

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
