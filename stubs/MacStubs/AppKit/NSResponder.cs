// Stands in for Xamarin.Mac AppKit.NSResponder, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(NSCoder coder) { }
        protected NSResponder(NSObjectFlag t) { }
        protected internal NSResponder(NativeHandle handle) { }
        public virtual NSResponder NextResponder { get; set; }
        public virtual bool AcceptsFirstResponder() => false;
        public virtual bool BecomeFirstResponder() => true;
        public virtual bool ResignFirstResponder() => true;
        public virtual void MouseDown(NSEvent theEvent) { }
        public virtual void MouseUp(NSEvent theEvent) { }
        public virtual void MouseDragged(NSEvent theEvent) { }
        public virtual void MouseMoved(NSEvent theEvent) { }
        public virtual void MouseEntered(NSEvent theEvent) { }
        public virtual void MouseExited(NSEvent theEvent) { }
        public virtual void RightMouseDown(NSEvent theEvent) { }
        public virtual void RightMouseUp(NSEvent theEvent) { }
        public virtual void OtherMouseDown(NSEvent theEvent) { }
        public virtual void ScrollWheel(NSEvent theEvent) { }
        public virtual void KeyDown(NSEvent theEvent) { }
        public virtual void KeyUp(NSEvent theEvent) { }
        public virtual void FlagsChanged(NSEvent theEvent) { }
        public virtual void CursorUpdate(NSEvent theEvent) { }
        public virtual NSMenu Menu { get; set; }
        public virtual bool ValidateProposedFirstResponder(NSResponder responder, NSEvent forEvent) => true;
    }
}
