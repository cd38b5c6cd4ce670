// Stands in for Xamarin.Mac AppKit.NSWindowController, AppKit (macOS UI framework): keeps its window; a window nib named N stands for one window of the class registered as N ([Register(N)]), made from a coder and woken.
using System;
using System.Linq;
using System.Reflection;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSWindowController : NSResponder
    {
        NSWindow _window;
        bool _loading;
        public NSWindowController() { }
        public NSWindowController(NSWindow window) { Window = window; }
        public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }
        public virtual string WindowNibName { get; }
        public NSWindowController(NSCoder coder) { }
        protected NSWindowController(NSObjectFlag t) { }
        protected internal NSWindowController(NativeHandle handle) { }
        public virtual NSWindow Window { get { if (_window == null && !_loading) { _loading = true; try { LoadWindow(); } finally { _loading = false; } if (_window != null) WindowDidLoad(); } return _window; } set { _window = value; if (value != null) value.WindowController = this; } }
        public virtual void LoadWindow()
        {
            var type = WindowNibName == null ? null : AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .FirstOrDefault(t => typeof(NSWindow).IsAssignableFrom(t) && t.GetCustomAttribute<RegisterAttribute>()?.Name == WindowNibName);
            if (type == null) return;
            var window = (NSWindow)Activator.CreateInstance(type, new NSCoder());
            Window = window;
            window.AwakeFromNib();
            AwakeFromNib();
        }
        static Type[] Types(Assembly assembly) { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }
        public virtual void WindowDidLoad() { }
        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);
        public virtual void Close() => _window?.Close();
        public virtual NSViewController ContentViewController { get => Window?.ContentViewController; set { if (Window != null) Window.ContentViewController = value; } }
        public virtual NSStoryboard Storyboard { get; set; }
    }
}
