// Stands in for Xamarin.Mac AppKit.NSView, AppKit (macOS UI framework): keeps frame, subviews, hidden state, layer and constraints (stored, not solved); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using CoreAnimation;

namespace AppKit
{
    public class NSView : NSResponder
    {
        readonly List<NSView> _subviews = new List<NSView>();
        readonly List<NSLayoutConstraint> _constraints = new List<NSLayoutConstraint>();
        readonly List<NSTrackingArea> _trackingAreas = new List<NSTrackingArea>();
        CGRect _frame;
        public NSView() { }
        public NSView(CGRect frameRect) { _frame = frameRect; }
        public NSView(NSCoder coder) { }
        protected NSView(NSObjectFlag t) { }
        protected internal NSView(NativeHandle handle) { }
        public virtual CGRect Frame { get => _frame; set { var old = _frame.Size; _frame = value; if (old != value.Size) SetFrameSize(value.Size); } }
        /// <summary>
        /// Bounds here always have a zero origin, and setting them resizes the frame; in AppKit
        /// bounds keep their own origin and scale, and setting them leaves the frame as it is.
        /// </summary>
        public virtual CGRect Bounds { get => new CGRect(CGPoint.Empty, _frame.Size); set => _frame.Size = value.Size; }
        public virtual void SetFrameSize(CGSize newSize) { _frame.Size = newSize; }
        public virtual void SetFrameOrigin(CGPoint newOrigin) { _frame.Location = newOrigin; }
        /// <summary>
        /// Every old subview is removed and each new one added, so a view in both arrays gets the
        /// move callbacks again; AppKit only reorders the views that stay.
        /// </summary>
        public virtual NSView[] Subviews { get => _subviews.ToArray(); set { foreach (var v in _subviews.ToArray()) v.RemoveFromSuperview(); foreach (var v in value) AddSubview(v); } }
        public virtual NSView Superview { get; private set; }
        public virtual NSWindow Window => _window ?? Superview?.Window;
        internal NSWindow _window;
        public virtual void AddSubview(NSView aView)
        {
            if (aView == null) return;
            aView.RemoveFromSuperview();
            aView.ViewWillMoveToSuperview(this);
            _subviews.Add(aView);
            aView.Superview = this;
            aView.ViewDidMoveToSuperview();
            aView.ViewDidMoveToWindow();
        }
        public virtual void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
        {
            AddSubview(aView);
            if (otherView != null && _subviews.Remove(aView)) _subviews.Insert(Math.Max(0, _subviews.IndexOf(otherView) + (place == NSWindowOrderingMode.Above ? 1 : 0)), aView);
        }
        public virtual void RemoveFromSuperview()
        {
            var parent = Superview;
            if (parent == null) return;
            ViewWillMoveToSuperview(null);
            parent._subviews.Remove(this);
            parent._constraints.RemoveAll(c => c.FirstItem == this || c.SecondItem == this);
            Superview = null;
            ViewDidMoveToSuperview();
            ViewDidMoveToWindow();
        }
        public virtual void ReplaceSubviewWith(NSView oldView, NSView newView)
        {
            var index = _subviews.IndexOf(oldView);
            if (index < 0) { AddSubview(newView); return; }
            oldView.RemoveFromSuperview();
            AddSubview(newView);
            _subviews.Remove(newView);
            _subviews.Insert(index, newView);
        }
        public virtual bool IsDescendantOf(NSView view) { for (var v = this; v != null; v = v.Superview) if (v == view) return true; return false; }
        public virtual void ViewWillMoveToSuperview(NSView newSuperview) { }
        public virtual void ViewDidMoveToSuperview() { }
        public virtual void ViewDidMoveToWindow() { }
        public virtual bool Hidden { get; set; }
        public virtual bool IsHiddenOrHasHiddenAncestor => Hidden || (Superview?.IsHiddenOrHasHiddenAncestor ?? false);
        public virtual nfloat AlphaValue { get; set; } = 1;
        public virtual bool WantsLayer { get => _wantsLayer; set { _wantsLayer = value; if (value && _layer == null) _layer = MakeBackingLayer(); } }
        bool _wantsLayer;
        CALayer _layer;
        public virtual CALayer Layer { get => _layer; set => _layer = value; }
        public virtual CALayer MakeBackingLayer() => new CALayer();
        public virtual bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;
        public virtual NSViewResizingMask AutoresizingMask { get; set; }
        public virtual NSLayoutConstraint[] Constraints => _constraints.ToArray();
        public virtual void AddConstraint(NSLayoutConstraint constraint) { if (constraint != null && !_constraints.Contains(constraint)) { _constraints.Add(constraint); constraint.Owner = this; } }
        public virtual void AddConstraints(params NSLayoutConstraint[] constraints) { foreach (var c in constraints ?? new NSLayoutConstraint[0]) AddConstraint(c); }
        public virtual void RemoveConstraint(NSLayoutConstraint constraint) { if (_constraints.Remove(constraint)) constraint.Owner = null; }
        public virtual void RemoveConstraints(params NSLayoutConstraint[] constraints) { foreach (var c in constraints ?? new NSLayoutConstraint[0]) RemoveConstraint(c); }
        public virtual void SetContentHuggingPriorityForOrientation(float priority, NSLayoutConstraintOrientation orientation) => _hugging[(int)orientation] = priority;
        public virtual void SetContentCompressionResistancePriority(float priority, NSLayoutConstraintOrientation orientation) => _compression[(int)orientation] = priority;
        readonly float[] _hugging = { 250, 250 };
        readonly float[] _compression = { 750, 750 };
        public virtual CGSize IntrinsicContentSize => new CGSize(-1, -1);
        public virtual void InvalidateIntrinsicContentSize() { }
        /// <summary>
        /// Gives the current frame size; AppKit works out the smallest size that the view's
        /// constraints allow.
        /// </summary>
        public virtual CGSize FittingSize => _frame.Size;
        public virtual bool NeedsDisplay { get; set; }
        public virtual bool NeedsUpdateConstraints { get; set; }
        public virtual void Layout() { }
        public virtual void LayoutSubtreeIfNeeded() { }
        public virtual void SetNeedsDisplayInRect(CGRect invalidRect) { }
        public virtual void Display() { }
        public virtual void DisplayIfNeeded() { }
        public virtual void DrawRect(CGRect dirtyRect) { }
        public virtual void UpdateTrackingAreas() { }
        public virtual bool IsFlipped => false;
        public virtual bool IsOpaque => false;
        public virtual NSTrackingArea[] TrackingAreas() => _trackingAreas.ToArray();
        public virtual void AddTrackingArea(NSTrackingArea trackingArea) { if (trackingArea != null) _trackingAreas.Add(trackingArea); }
        public virtual void RemoveTrackingArea(NSTrackingArea trackingArea) => _trackingAreas.Remove(trackingArea);
        public virtual void AddCursorRect(CGRect aRect, NSCursor cursor) { }
        public virtual void ResetCursorRects() { }
        /// <summary>
        /// The point comes back unchanged; AppKit converts it between the two views' coordinate
        /// systems.
        /// </summary>
        public virtual CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView) => aPoint;
        /// <summary>
        /// Unchanged here as well, where AppKit converts into the other view's coordinates.
        /// </summary>
        public virtual CGPoint ConvertPointToView(CGPoint aPoint, NSView aView) => aPoint;
        public virtual string ToolTip { get; set; }
        public virtual string Identifier { get; set; }
        public virtual NSAppearance Appearance { get; set; }
        public virtual NSAppearance EffectiveAppearance => Appearance ?? Superview?.EffectiveAppearance ?? NSAppearance.CurrentAppearance;
        public virtual NSShadow Shadow { get; set; }
        public virtual nint Tag { get; set; }
        public virtual NSFocusRingType FocusRingType { get; set; }
        public virtual void RegisterForDraggedTypes(string[] newTypes) => RegisteredDragTypes = newTypes;
        public virtual void UnregisterDraggedTypes() => RegisteredDragTypes = new string[0];
        public virtual string[] RegisteredDragTypes { get; private set; } = new string[0];
        public virtual NSDragOperation DraggingEntered(INSDraggingInfo sender) => NSDragOperation.None;
        public virtual void DraggingExited(INSDraggingInfo sender) { }
        public virtual void DraggingEnded(INSDraggingInfo sender) { }
        public virtual bool PerformDragOperation(INSDraggingInfo sender) => false;
        public virtual NSLayoutXAxisAnchor LeadingAnchor => new NSLayoutXAxisAnchor(this, NSLayoutAttribute.Leading);
        public virtual NSLayoutXAxisAnchor TrailingAnchor => new NSLayoutXAxisAnchor(this, NSLayoutAttribute.Trailing);
        public virtual NSLayoutDimension WidthAnchor => new NSLayoutDimension(this, NSLayoutAttribute.Width);
        public virtual NSLayoutDimension HeightAnchor => new NSLayoutDimension(this, NSLayoutAttribute.Height);
        public virtual bool CanDrawSubviewsIntoLayer { get; set; }
        public virtual NSScrollView EnclosingScrollView { get { for (var v = Superview; v != null; v = v.Superview) if (v is NSScrollView s) return s; return null; } }
        public virtual void ViewDidEndLiveResize() { }
        public virtual void ViewWillDraw() { }
        public virtual void AddGestureRecognizer(NSGestureRecognizer gestureRecognizer) { _gestures.Add(gestureRecognizer); gestureRecognizer.View = this; }
        readonly List<NSGestureRecognizer> _gestures = new List<NSGestureRecognizer>();
        public virtual bool AccessibilityEnabled { get; set; }
        public virtual string AccessibilityIdentifier { get; set; }
        public virtual string AccessibilityRole { get; set; }
        public virtual bool AccessibilityElement { get; set; }
        public virtual bool ClipsToBounds { get; set; }
        public virtual bool IsMouseInRect(CGPoint point, CGRect rect) => rect.Contains(point);
        public virtual CoreImage.CIFilter[] ContentFilters { get; set; }
        public virtual void RemoveCursorRect(CGRect aRect, NSCursor cursor) { }
        /// <summary>Orders the subviews by the comparison (a stable sort).</summary>
        public virtual void SortSubviews(Func<NSView, NSView, NSComparisonResult> comparer)
        {
            var sorted = _subviews.Select((v, i) => (v, i)).OrderBy(x => x, Comparer<(NSView v, int i)>.Create((a, b) => { var r = (int)comparer(a.v, b.v); return r != 0 ? r : a.i.CompareTo(b.i); })).Select(x => x.v).ToList();
            _subviews.Clear();
            _subviews.AddRange(sorted);
        }
        public virtual NSCompositingOperation CompositingOperation { get; set; } = NSCompositingOperation.SourceOver;
    }
}
