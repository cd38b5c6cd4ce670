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
        public virtual nint SegmentCount { get => _segments.Count; set { while (_segments.Count < value) _segments.Add(("", null, true, 0)); while (_segments.Count > value) _segments.RemoveAt(_segments.Count - 1); } }
        public virtual nint SelectedSegment { get; set; } = -1;
        public virtual NSSegmentStyle SegmentStyle { get; set; }
        public virtual NSSegmentSwitchTracking TrackingMode { get; set; }
        public virtual void SetLabel(string label, nint segment) => _segments[(int)segment] = (label, _segments[(int)segment].Image, _segments[(int)segment].Enabled, _segments[(int)segment].Width);
        public virtual string GetLabel(nint segment) => _segments[(int)segment].Label;
        public virtual void SetImage(NSImage image, nint segment) => _segments[(int)segment] = (_segments[(int)segment].Label, image, _segments[(int)segment].Enabled, _segments[(int)segment].Width);
        public virtual NSImage GetImage(nint segment) => _segments[(int)segment].Image;
        public virtual void SetEnabled(bool enabled, nint segment) => _segments[(int)segment] = (_segments[(int)segment].Label, _segments[(int)segment].Image, enabled, _segments[(int)segment].Width);
        public virtual bool IsEnabled(nint segment) => _segments[(int)segment].Enabled;
        public virtual void SetWidth(nfloat width, nint segment) => _segments[(int)segment] = (_segments[(int)segment].Label, _segments[(int)segment].Image, _segments[(int)segment].Enabled, width);
        public virtual nfloat GetWidth(nint segment) => _segments[(int)segment].Width;
        public virtual void SetSelected(bool selected, nint segment) { if (selected) SelectedSegment = segment; else if (SelectedSegment == segment) SelectedSegment = -1; }
        public virtual bool IsSelectedForSegment(nint segment) => SelectedSegment == segment;
        public virtual void SelectSegment(nint segment) { SelectedSegment = segment; SendAction(Action, Target); }
    }
}
