// Stands in for Xamarin.Mac AppKit.NSWindowController, AppKit (macOS UI framework): keeps its window.
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSWindowController : NSResponder
    {
        NSWindow _window;
        public NSWindowController() { }
        public NSWindowController(NSWindow window) { Window = window; }
        public NSWindowController(string windowNibName) { }
        public NSWindowController(NSCoder coder) { }
        protected NSWindowController(NSObjectFlag t) { }
        protected internal NSWindowController(NativeHandle handle) { }
        public virtual NSWindow Window { get { if (_window == null) { LoadWindow(); WindowDidLoad(); } return _window; } set { _window = value; if (value != null) value.WindowController = this; } }
        public virtual bool IsWindowLoaded => _window != null;
        public virtual void LoadWindow() { }
        public virtual void WindowDidLoad() { }
        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);
        public virtual void Close() => _window?.Close();
        public virtual NSViewController ContentViewController { get => Window?.ContentViewController; set { if (Window != null) Window.ContentViewController = value; } }
        public virtual NSObject Document { get; set; }
        public virtual bool ShouldCascadeWindows { get; set; }
        public virtual string WindowFrameAutosaveName { get; set; }
        public virtual NSStoryboard Storyboard { get; set; }
    }
}
