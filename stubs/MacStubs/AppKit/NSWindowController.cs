// Stands in for Xamarin.Mac AppKit.NSWindowController, AppKit (macOS UI framework): keeps its window; a nib name gives the window class registered under that name.
using System;
using System.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSWindowController : NSResponder
    {
        NSWindow _window;
        public NSWindowController() { }
        public NSWindowController(NSWindow window) { Window = window; }
        public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }
        public virtual string WindowNibName { get; }
        bool _loading;
        public NSWindowController(NSCoder coder) { }
        protected NSWindowController(NSObjectFlag t) { }
        protected internal NSWindowController(NativeHandle handle) { }
        public virtual NSWindow Window { get { if (_window == null && !_loading) { _loading = true; LoadWindow(); WindowDidLoad(); _loading = false; } return _window; } set { _window = value; if (value != null) value.WindowController = this; } }
        /// <summary>What loading the nib does here: makes the window class registered under the nib's name (initWithCoder).</summary>
        public virtual void LoadWindow()
        {
            var type = WindowNibName == null ? null : AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => typeof(NSWindow).IsAssignableFrom(t) && (t.GetCustomAttributes(typeof(RegisterAttribute), false).FirstOrDefault() as RegisterAttribute)?.Name == WindowNibName);
            // A nib name that no registered window class carries leaves Window null in this stub,
            // and no nib file is read, unlike AppKit, which loads the nib of that name from the
            // bundle.
            if (type != null) Window = (NSWindow)Activator.CreateInstance(type, new NSCoder());
        }
        public virtual void WindowDidLoad() { }
        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);
        public virtual void Close() => _window?.Close();
        public virtual NSViewController ContentViewController { get => Window?.ContentViewController; set { if (Window != null) Window.ContentViewController = value; } }
        public virtual NSStoryboard Storyboard { get; set; }
    }
}
