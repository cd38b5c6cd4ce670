// Stands in for Xamarin.Mac AppKit.NSWindow, AppKit (macOS UI framework): keeps content, title, frame and visibility; lists itself in NSApplication.SharedApplication.Windows.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSWindow : NSResponder
    {
        public static readonly NSString WillCloseNotification = new NSString("NSWindowWillCloseNotification");
        public static readonly NSString DidResizeNotification = new NSString("NSWindowDidResizeNotification");
        public static readonly NSString DidMiniaturizeNotification = new NSString("NSWindowDidMiniaturizeNotification");
        public static readonly NSString DidDeminiaturizeNotification = new NSString("NSWindowDidDeminiaturizeNotification");
        public static readonly NSString DidBecomeKeyNotification = new NSString("NSWindowDidBecomeKeyNotification");
        public static readonly NSString DidResignKeyNotification = new NSString("NSWindowDidResignKeyNotification");
        NSView _contentView;
        NSViewController _contentViewController;
        CGRect _frame;
        public NSWindow() : this(new CGRect(0, 0, 480, 360), NSWindowStyle.Titled, NSBackingStore.Buffered, false) { }
        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
            // The content rect is kept as the frame itself; in AppKit the frame is the content
            // rect grown by the title bar and border.
            _frame = contentRect;
            StyleMask = aStyle;
            ContentView = new NSView(new CGRect(CGPoint.Empty, contentRect.Size));
            NSApplication.SharedApplication.AddWindow(this);
        }
        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : this(contentRect, aStyle, bufferingType, deferCreation) { }
        public NSWindow(NSCoder coder) : this() { }
        protected NSWindow(NSObjectFlag t) : this() { }
        protected internal NSWindow(NativeHandle handle) : this() { }
        /// <summary>As in AppKit, the content view sits in the window's frame view (title bar included).</summary>
        public virtual NSView ContentView { get => _contentView; set { if (_contentView != null) { _contentView._window = null; _contentView.RemoveFromSuperview(); } _contentView = value; if (value != null) { value._window = this; (_frameView ??= new NSView(new CGRect(CGPoint.Empty, _frame.Size)) { _window = this }).AddSubview(value); } } }
        NSView _frameView;
        public virtual NSViewController ContentViewController { get => _contentViewController; set { _contentViewController = value; if (value != null) ContentView = value.View; } }
        public virtual NSWindowController WindowController { get; set; }
        public virtual string Title { get; set; } = "";
        public virtual NSWindowStyle StyleMask { get; set; }
        public virtual CGRect Frame => _frame;
        public virtual void SetFrame(CGRect frameRect, bool display) { _frame = frameRect; _frameView?.SetFrameSize(frameRect.Size); OnNotification(DidResizeNotification); }
        public virtual void SetFrame(CGRect frameRect, bool display, bool animate) => SetFrame(frameRect, display);
        public virtual void SetFrameOrigin(CGPoint aPoint) => _frame.Location = aPoint;
        /// <summary>
        /// Sets the frame size to the content size and leaves the frame and content views at their
        /// size; AppKit resizes the content view and makes the frame larger by the title bar.
        /// </summary>
        public virtual void SetContentSize(CGSize aSize) { _frame.Size = aSize; OnNotification(DidResizeNotification); }
        public virtual CGSize MinSize { get; set; }
        public virtual CGSize MaxSize { get; set; }
        /// <summary>
        /// Leaves the frame where it is; AppKit moves the window to the middle of its screen.
        /// </summary>
        public virtual void Center() { }
        public virtual NSScreen Screen => NSScreen.MainScreen;
        public virtual bool IsVisible { get; private set; }
        public virtual bool IsKeyWindow { get; private set; }
        public virtual void MakeKeyAndOrderFront(NSObject sender)
        {
            foreach (var w in NSApplication.SharedApplication.Windows) if (w != this && w.IsKeyWindow) { w.IsKeyWindow = false; w.OnNotification(DidResignKeyNotification); }
            NSApplication.SharedApplication.AddWindow(this);
            Show();
            IsKeyWindow = true;
            OnNotification(DidBecomeKeyNotification);
        }
        public virtual void MakeKeyWindow() => MakeKeyAndOrderFront(null);
        public virtual void OrderFront(NSObject sender) { NSApplication.SharedApplication.AddWindow(this); Show(); }
        /// <summary>Shows the window; its content controller hears ViewWillAppear and ViewDidAppear, as on screen.</summary>
        void Show()
        {
            if (IsVisible) return;
            ContentViewController?.ViewWillAppear();
            IsVisible = true;
            ContentViewController?.ViewDidAppear();
        }
        void Hide()
        {
            if (!IsVisible) return;
            ContentViewController?.ViewWillDisappear();
            IsVisible = false;
            ContentViewController?.ViewDidDisappear();
        }
        public virtual void OrderFrontRegardless() => OrderFront(null);
        public virtual void OrderOut(NSObject sender) { Hide(); IsKeyWindow = false; }
        public virtual void PerformClose(NSObject sender) { if ((Delegate as NSWindowDelegate)?.WindowShouldClose(this) ?? WindowShouldClose?.Invoke(this) ?? true) Close(); }
        public Func<NSObject, bool> WindowShouldClose { get; set; }
        /// <summary>Posts WillClose, hides the window and takes it off the application's list.</summary>
        public virtual void Close()
        {
            var n = NSNotification.FromName(WillCloseNotification, this);
            (Delegate as NSWindowDelegate)?.WillClose(n);
            WillClose?.Invoke(this, new NSNotificationEventArgs(n));
            NSNotificationCenter.DefaultCenter.PostNotification(n);
            Hide();
            IsKeyWindow = false;
            NSApplication.SharedApplication.RemoveWindow(this);
        }
        public event EventHandler WillClose;
        void OnNotification(string name) => NSNotificationCenter.DefaultCenter.PostNotification(NSNotification.FromName(name, this));
        public virtual INSWindowDelegate Delegate { get; set; }
        public virtual bool ReleasedWhenClosed { get; set; }
        public virtual NSWindowLevel Level { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool IsOpaque { get; set; } = true;
        public virtual bool HasShadow { get; set; } = true;
        public virtual nfloat AlphaValue { get; set; } = 1;
        public virtual bool TitlebarAppearsTransparent { get; set; }
        public virtual NSWindowTitleVisibility TitleVisibility { get; set; }
        public virtual bool MovableByWindowBackground { get; set; }
        public virtual bool Movable { get; set; } = true;
        public virtual NSWindowCollectionBehavior CollectionBehavior { get; set; }
        public virtual NSAppearance Appearance { get; set; }
        public virtual NSAppearance EffectiveAppearance => Appearance ?? NSAppearance.CurrentAppearance;
        public virtual bool HidesOnDeactivate { get; set; }
        readonly Dictionary<NSWindowButton, NSButton> _buttons = new Dictionary<NSWindowButton, NSButton>();
        public virtual NSWindow ParentWindow { get; set; }
        readonly List<NSWindow> _children = new List<NSWindow>();
        public virtual void RemoveChildWindow(NSWindow childWin) { _children.Remove(childWin); childWin.ParentWindow = null; }
        public virtual NSWindow AttachedSheet { get; private set; }
        public virtual void BeginSheet(NSWindow sheetWindow, Action<nint> completionHandler) { AttachedSheet = sheetWindow; sheetWindow.OrderFront(this); _sheetHandler = completionHandler; }
        public virtual void EndSheet(NSWindow sheetWindow) => EndSheet(sheetWindow, 0);
        public virtual void EndSheet(NSWindow sheetWindow, nint returnCode) { AttachedSheet = null; sheetWindow.OrderOut(this); var h = _sheetHandler; _sheetHandler = null; h?.Invoke(returnCode); }
        Action<nint> _sheetHandler;
        public virtual void AddTitlebarAccessoryViewController(NSTitlebarAccessoryViewController childViewController) => _accessories.Add(childViewController);
        public virtual NSTitlebarAccessoryViewController[] TitlebarAccessoryViewControllers => _accessories.ToArray();
        readonly List<NSTitlebarAccessoryViewController> _accessories = new List<NSTitlebarAccessoryViewController>();
        public virtual void Display() { }
        public virtual void Update() { }
        public virtual void LayoutIfNeeded() { }
        /// <summary>
        /// Always 1 here; AppKit gives the scale of the window's screen, such as 2 on a Retina
        /// display.
        /// </summary>
        public virtual nfloat BackingScaleFactor => 1;
        /// <summary>
        /// Always the zero point; AppKit gives the mouse's current position in window coordinates.
        /// </summary>
        public virtual CGPoint MouseLocationOutsideOfEventStream => CGPoint.Empty;
        /// <summary>
        /// Returns the rect unchanged; AppKit offsets it by the window's position on screen.
        /// </summary>
        public virtual CGRect ConvertRectToScreen(CGRect aRect) => aRect;
        public virtual bool WorksWhenModal => false;
        public static class Notifications
        {
            static NSObject Observe(string name, NSObject sender, EventHandler<NSNotificationEventArgs> handler) => NSNotificationCenter.DefaultCenter.AddObserver(name, n => handler(n.Object, new NSNotificationEventArgs(n)), sender);
            public static NSObject ObserveWillClose(EventHandler<NSNotificationEventArgs> handler) => Observe(WillCloseNotification, null, handler);
            public static NSObject ObserveWillClose(NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler) => Observe(WillCloseNotification, objectToObserve, handler);
            public static NSObject ObserveDidResize(NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler) => Observe(DidResizeNotification, objectToObserve, handler);
            public static NSObject ObserveDidResize(EventHandler<NSNotificationEventArgs> handler) => Observe(DidResizeNotification, null, handler);
            public static NSObject ObserveDidMiniaturize(NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler) => Observe(DidMiniaturizeNotification, objectToObserve, handler);
            public static NSObject ObserveDidDeminiaturize(NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler) => Observe(DidDeminiaturizeNotification, objectToObserve, handler);
            public static NSObject ObserveDidBecomeKey(NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler) => Observe(DidBecomeKeyNotification, objectToObserve, handler);
            public static NSObject ObserveDidResignKey(NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler) => Observe(DidResignKeyNotification, objectToObserve, handler);
        }
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSWindowDelegate; }
        public virtual NSWindow SheetParent => NSApplication.SharedApplication.Windows.FirstOrDefault(w => w.AttachedSheet == this);
        public virtual string Identifier { get; set; }
        public virtual bool PreventsApplicationTerminationWhenModal { get; set; } = true;
        /// <summary>
        /// Unchanged as well, where AppKit adds the window's screen position.
        /// </summary>
        public virtual CGPoint ConvertPointToScreen(CGPoint point) => point;
        public virtual bool IsMovable { get => Movable; set => Movable = value; }
        public virtual void RemoveTitlebarAccessoryViewControllerAtIndex(nint index) => _accessories.RemoveAt((int)index);
        public virtual void DisplayIfNeeded() { }
    }
}
