// Stands in for Xamarin.Mac AppKit.NSSegmentedControl, AppKit (macOS UI framework): keeps its segments and the selected one.
using System;
using System.Collections.Generic;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSSegmentedControl : NSControl
    {
        readonly List<(string Label, NSImage Image, bool Enabled, nfloat Width)> _segments = new List<(string, NSImage, bool, nfloat)>();
        public NSSegmentedControl() { }
        public NSSegmentedControl(CGRect frameRect) : base(frameRect) { }
        protected internal NSSegmentedControl(NativeHandle handle) : base(handle) { }
        public virtual nint SelectedSegment { get; set; } = -1;
        public virtual NSImage GetImage(nint segment) => _segments[(int)segment].Image;
        public virtual void SetSelected(bool selected, nint segment) { if (selected) SelectedSegment = segment; else if (SelectedSegment == segment) SelectedSegment = -1; }
    }
}
