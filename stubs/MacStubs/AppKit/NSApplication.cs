// Stands in for Xamarin.Mac AppKit.NSApplication, AppKit (macOS UI framework): runs a main-thread loop: DidFinishLaunching, then the posted work, until Terminate.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSApplication : NSResponder
    {
        static NSApplication _shared;
        static bool _stop;
        readonly List<NSWindow> _windows = new List<NSWindow>();
        NSApplication() { }
        public static bool CheckForIllegalCrossThreadCalls { get; set; } = true;
        public static NSApplication SharedApplication => _shared ?? (_shared = new NSApplication());
        /// <summary>Makes this thread the main thread and routes the macOS libraries the entry assembly imports.</summary>
        public static void Init()
        {
            MainThreadQueue.SetMainThread();
            _ = SharedApplication;
            SystemLibraries.Route(System.Reflection.Assembly.GetEntryAssembly());
        }
        public static void Main(string[] args) { Init(); SharedApplication.Run(); }
        public virtual INSApplicationDelegate Delegate { get; set; }
        public virtual void Run()
        {
            if (!MainThreadQueue.HasMainThread) MainThreadQueue.SetMainThread();
            _stop = false;
            var launched = NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", this);
            // A SIGTERM (a quitting script, logout) is the quit Apple event while the loop runs.
            using var quit = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, c =>
            {
                c.Cancel = true;
                MainThreadQueue.Post(() =>
                {
                    NSAppleEventManager.SharedAppleEventManager.CurrentAppleEvent = new NSAppleEventDescriptor { EventID = AEEventID.QuitApplication };
                    try { Terminate(this); } finally { NSAppleEventManager.SharedAppleEventManager.CurrentAppleEvent = null; }
                });
            });
            // As in Cocoa, launching finishes before the loop runs what was posted earlier.
            MainThreadQueue.Run(() => _stop, () =>
            {
                (Delegate as NSApplicationDelegate)?.WillFinishLaunching(NSNotification.FromName("NSApplicationWillFinishLaunchingNotification", this));
                (Delegate as NSApplicationDelegate)?.DidFinishLaunching(launched);
                NSNotificationCenter.DefaultCenter.PostNotification(launched);
            });
        }
        /// <summary>Asks the delegate, tells it the app will end, then ends Run.</summary>
        public virtual void Terminate(NSObject sender)
        {
            MainThreadQueue.Invoke(() =>
            {
                var app = Delegate as NSApplicationDelegate;
                if (app != null && app.ApplicationShouldTerminate(this) == NSApplicationTerminateReply.Cancel) return;
                app?.WillTerminate(NSNotification.FromName("NSApplicationWillTerminateNotification", this));
                _stop = true;
            });
        }
        public virtual void Stop(NSObject sender) => _stop = true;
        public virtual NSWindow[] Windows { get { lock (_windows) return _windows.ToArray(); } }
        internal void AddWindow(NSWindow window) { lock (_windows) if (!_windows.Contains(window)) _windows.Add(window); }
        internal void RemoveWindow(NSWindow window) { lock (_windows) _windows.Remove(window); }
        public virtual NSWindow KeyWindow => Windows.LastOrDefault(w => w.IsKeyWindow);
        public virtual NSWindow MainWindow => KeyWindow;
        sealed class ModalSession { public NSWindow Window; public nint? Response; }
        readonly List<ModalSession> _modals = new List<ModalSession>();
        /// <summary>The window of the innermost modal session.</summary>
        public virtual NSWindow ModalWindow { get { lock (_modals) return _modals.LastOrDefault(m => m.Response == null)?.Window; } }
        /// <summary>
        /// Makes the window the modal window and runs the posted work until StopModal, AbortModal or
        /// the window's own answer (an alert's or a panel's button) ends the session. With no main
        /// thread set up (a library use, a test) every thread is the main thread: the caller waits
        /// for the answer, which another thread gives.
        /// </summary>
        public virtual nint RunModalForWindow(NSWindow theWindow)
        {
            if (!MainThreadQueue.IsMainThread) { nint answer = 0; MainThreadQueue.Invoke(() => answer = RunModalForWindow(theWindow)); return answer; }
            var session = new ModalSession { Window = theWindow };
            var loop = MainThreadQueue.IsRunning;
            lock (_modals) _modals.Add(session);
            try
            {
                theWindow?.MakeKeyAndOrderFront(this);
                MainThreadQueue.Run(() => session.Response != null || loop && _stop);
            }
            finally { lock (_modals) _modals.Remove(session); }
            return session.Response ?? -1001;
        }
        public virtual void StopModal() => EndModal(null, -1000);
        public virtual void AbortModal() => EndModal(null, -1001);
        /// <summary>Ends the modal session of the window (the innermost one when null) with the response.</summary>
        internal bool EndModal(NSWindow window, nint response)
        {
            lock (_modals)
            {
                var session = _modals.LastOrDefault(m => window == null || m.Window == window);
                if (session == null || session.Response != null) return false;
                session.Response = response;
            }
            MainThreadQueue.Wake();
            return true;
        }
        public virtual void ActivateIgnoringOtherApps(bool flag) => Active = true;
        public virtual bool Active { get; private set; }
        public virtual void Hide(NSObject sender) => Active = false;
        public virtual void Unhide(NSObject sender) { }
        public virtual NSApplicationActivationPolicy ActivationPolicy { get; set; }
        public virtual NSMenu MainMenu { get; set; }
        public virtual NSAppearance Appearance { get; set; }
        public virtual NSAppearance EffectiveAppearance => Appearance ?? NSAppearance.CurrentAppearance;
        public virtual bool SendAction(Selector theAction, NSObject theTarget, NSObject sender) => theAction?.TryInvoke(theTarget, sender) ?? false;
        public virtual NSObject ServicesProvider { get; set; }
        public virtual bool IsRunning => MainThreadQueue.IsRunning;
        public virtual void DisableRelaunchOnLogin() { }
    }
}
