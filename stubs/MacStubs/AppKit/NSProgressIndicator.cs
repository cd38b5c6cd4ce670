// Stands in for Xamarin.Mac AppKit.NSProgressIndicator, AppKit (macOS UI framework): keeps value, range and whether it animates.
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator() { }
        public NSProgressIndicator(CGRect frameRect) : base(frameRect) { }
        public NSProgressIndicator(NSCoder coder) : base(coder) { }
        protected internal NSProgressIndicator(NativeHandle handle) : base(handle) { }
        public virtual double DoubleValue { get; set; }
        public virtual double MinValue { get; set; }
        public virtual double MaxValue { get; set; } = 100;
        public virtual bool Indeterminate { get; set; } = true;
        public virtual NSProgressIndicatorStyle Style { get; set; }
        public virtual NSControlSize ControlSize { get; set; }
        public virtual bool DisplayedWhenStopped { get; set; } = true;
        public virtual bool UsesThreadedAnimation { get; set; }
        public virtual bool Bezeled { get; set; } = true;
        public bool IsAnimating { get; private set; }
        public virtual void StartAnimation(NSObject sender) => IsAnimating = true;
        public virtual void StopAnimation(NSObject sender) => IsAnimating = false;
        public virtual void IncrementBy(double delta) => DoubleValue += delta;
        public virtual void SizeToFit() { }
        public virtual bool IsDisplayedWhenStopped { get => DisplayedWhenStopped; set => DisplayedWhenStopped = value; }
    }
}
