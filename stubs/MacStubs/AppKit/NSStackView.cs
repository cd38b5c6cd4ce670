// Stands in for Xamarin.Mac AppKit.NSStackView, AppKit (macOS UI framework): keeps its arranged views in order; spacing and gravity are stored; a view set to the NotVisible priority (0) is detached from its subviews until its priority rises.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSStackView : NSView
    {
        readonly List<NSView> _arranged = new List<NSView>();
        readonly Dictionary<NSView, NSStackViewGravity> _gravity = new Dictionary<NSView, NSStackViewGravity>();
        readonly Dictionary<NSView, nfloat> _customSpacing = new Dictionary<NSView, nfloat>();
        public NSStackView() { }
        public NSStackView(CGRect frameRect) : base(frameRect) { }
        public NSStackView(NSCoder coder) : base(coder) { }
        protected internal NSStackView(NativeHandle handle) : base(handle) { }
        public virtual NSView[] ArrangedSubviews => _arranged.ToArray();
        public virtual NSView[] Views => _arranged.ToArray();
        public virtual void AddArrangedSubview(NSView view) { if (view.Superview != this) AddSubview(view); _arranged.Remove(view); _arranged.Add(view); }
        public virtual void InsertArrangedSubview(NSView view, nint index) { if (view.Superview != this) AddSubview(view); _arranged.Remove(view); _arranged.Insert(Math.Min((int)index, _arranged.Count), view); }
        public virtual void AddView(NSView view, NSStackViewGravity gravity) { AddArrangedSubview(view); _gravity[view] = gravity; }
        public virtual void InsertView(NSView view, nuint index, NSStackViewGravity gravity) { InsertArrangedSubview(view, (nint)index); _gravity[view] = gravity; }
        public virtual void RemoveView(NSView view) { _arranged.Remove(view); view.RemoveFromSuperview(); }
        public virtual void SetViews(NSView[] views, NSStackViewGravity gravity) { foreach (var v in _arranged.Where(v => _gravity.TryGetValue(v, out var g) && g == gravity).ToArray()) RemoveView(v); foreach (var v in views) AddView(v, gravity); }
        public override void RemoveFromSuperview() => base.RemoveFromSuperview();
        public override void AddSubview(NSView aView) { base.AddSubview(aView); }
        public virtual NSUserInterfaceLayoutOrientation Orientation { get; set; }
        public virtual NSLayoutAttribute Alignment { get; set; }
        public virtual NSStackViewDistribution Distribution { get; set; }
        public virtual nfloat Spacing { get; set; } = 8;
        public virtual NSEdgeInsets EdgeInsets { get; set; }
        /// <summary>
        /// This is stored but never read here, whereas AppKit uses it as the gap after the view and
        /// returns it from CustomSpacing.
        /// </summary>
        public virtual void SetCustomSpacing(nfloat spacing, NSView view) => _customSpacing[view] = spacing;
        public virtual void SetVisibilityPriority(float priority, NSView view) { if (priority <= 0 && view.Superview == this) view.RemoveFromSuperview(); else if (priority > 0 && _arranged.Contains(view) && view.Superview != this) base.AddSubview(view); }
        public virtual INSStackViewDelegate Delegate { get; set; }
    }
}
