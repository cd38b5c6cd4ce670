// Stands in for Xamarin.Mac AppKit.NSGestureRecognizer, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSGestureRecognizer : NSObject
    {
        public NSGestureRecognizer() { }
        public NSGestureRecognizer(NSObject target, Selector action) { Target = target; Action = action; }
        public NSGestureRecognizer(Action action) { _handler = action; }
        readonly Action _handler;
        public virtual NSObject Target { get; set; }
        public virtual Selector Action { get; set; }
        public virtual NSView View { get; internal set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual NSGestureRecognizerState State { get; set; }
        public virtual CGPoint LocationInView(NSView view) => CGPoint.Empty;
        /// <summary>What the gesture does when it is recognised: the handler, then the action on the target.</summary>
        public virtual void Recognize() { if (!Enabled) return; State = NSGestureRecognizerState.Ended; _handler?.Invoke(); Action?.TryInvoke(Target, this); }
    }
}
