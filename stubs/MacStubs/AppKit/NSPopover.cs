// Stands in for Xamarin.Mac AppKit.NSPopover, AppKit (macOS UI framework): keeps content and whether it is shown.
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSPopover : NSResponder
    {
        public NSPopover() { }
        public virtual NSViewController ContentViewController { get; set; }
        public virtual CGSize ContentSize { get; set; }
        public virtual NSPopoverBehavior Behavior { get; set; }
        public virtual bool Animates { get; set; } = true;
        public virtual NSAppearance Appearance { get; set; }
        public virtual bool Shown { get; private set; }
        public virtual CGRect PositioningRect { get; set; }
        public virtual INSPopoverDelegate Delegate { get; set; }
        public event EventHandler WillShow;
        public event EventHandler DidShow;
        public event EventHandler WillClose;
        public event EventHandler DidClose;
        public virtual void Show(CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            var n = NSNotification.FromName("NSPopoverWillShowNotification", this);
            WillShow?.Invoke(this, new NSNotificationEventArgs(n));
            _ = ContentViewController?.View;
            Shown = true;
            DidShow?.Invoke(this, new NSNotificationEventArgs(NSNotification.FromName("NSPopoverDidShowNotification", this)));
        }
        public virtual void Close()
        {
            if (!Shown) return;
            WillClose?.Invoke(this, new NSNotificationEventArgs(NSNotification.FromName("NSPopoverWillCloseNotification", this)));
            Shown = false;
            var n = NSNotification.FromName("NSPopoverDidCloseNotification", this);
            DidClose?.Invoke(this, new NSNotificationEventArgs(n));
            if (Delegate is NSObject d) new Selector("popoverDidClose:").TryInvoke(d, n);
        }
        public virtual void PerformClose(NSObject sender) => Close();
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSPopoverDelegate; }
    }
}
