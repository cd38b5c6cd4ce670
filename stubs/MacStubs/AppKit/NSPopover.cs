// Stands in for Xamarin.Mac AppKit.NSPopover, AppKit (macOS UI framework): keeps content and whether it is shown; shown content sits in a window of its own, and closing that window closes the popover (popoverDidClose: to its delegate).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSPopover : NSResponder
    {
        public NSPopover() { }
        NSWindow _window;
        public virtual NSViewController ContentViewController { get; set; }
        public virtual CGSize ContentSize { get; set; }
        public virtual NSPopoverBehavior Behavior { get; set; }
        public virtual bool Animates { get; set; } = true;
        public virtual NSAppearance Appearance { get; set; }
        public virtual bool Shown { get; private set; }
        public virtual INSPopoverDelegate Delegate { get; set; }
        public event EventHandler WillShow;
        public event EventHandler DidShow;
        public event EventHandler WillClose;
        public event EventHandler DidClose;
        public virtual void Show(CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            var n = NSNotification.FromName("NSPopoverWillShowNotification", this);
            WillShow?.Invoke(this, new NSNotificationEventArgs(n));
            // As in AppKit, the content is shown in a window of its own, a child of the anchor's.
            if (ContentViewController != null && ContentViewController.View.Window == null)
            {
                _window = new NSWindow { ContentViewController = ContentViewController, ParentWindow = positioningView?.Window };
                // The user closing that window closes the popover, which tells its delegate.
                _window.WillClose += (s, e) => { if (s == _window) { _window = null; Close(); } };
            }
            ContentViewController?.ViewWillAppear();
            Shown = true;
            ContentViewController?.ViewDidAppear();
            DidShow?.Invoke(this, new NSNotificationEventArgs(NSNotification.FromName("NSPopoverDidShowNotification", this)));
        }
        public virtual void Close()
        {
            if (!Shown) return;
            WillClose?.Invoke(this, new NSNotificationEventArgs(NSNotification.FromName("NSPopoverWillCloseNotification", this)));
            ContentViewController?.ViewWillDisappear();
            Shown = false;
            ContentViewController?.ViewDidDisappear();
            var n = NSNotification.FromName("NSPopoverDidCloseNotification", this);
            DidClose?.Invoke(this, new NSNotificationEventArgs(n));
            var window = _window;
            _window = null;
            window?.Close();
            if (Delegate is NSObject d) new Selector("popoverDidClose:").TryInvoke(d, n);
        }
        public virtual void PerformClose(NSObject sender) => Close();
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSPopoverDelegate; }
    }
}
