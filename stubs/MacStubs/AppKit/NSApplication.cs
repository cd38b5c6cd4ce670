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
        public static bool IgnoreMissingAssembliesDuringRegistration { get; set; }
        public static NSApplication SharedApplication => _shared ?? (_shared = new NSApplication());
        /// <summary>Makes this thread the main thread and routes the macOS libraries the entry assembly imports.</summary>
        public static void Init()
        {
            MainThreadQueue.SetMainThread();
            _ = SharedApplication;
            SystemLibraries.Route(System.Reflection.Assembly.GetEntryAssembly());
        }
        public static void Main(string[] args) { Init(); SharedApplication.Run(); }
        public static void EnsureUIThread() { }
        public virtual INSApplicationDelegate Delegate { get; set; }
        public virtual void Run()
        {
            if (!MainThreadQueue.HasMainThread) MainThreadQueue.SetMainThread();
            _stop = false;
            var launched = NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", this);
            MainThreadQueue.Post(() =>
            {
                (Delegate as NSApplicationDelegate)?.WillFinishLaunching(NSNotification.FromName("NSApplicationWillFinishLaunchingNotification", this));
                (Delegate as NSApplicationDelegate)?.DidFinishLaunching(launched);
                NSNotificationCenter.DefaultCenter.PostNotification(launched);
            });
            MainThreadQueue.Run(() => _stop);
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
        public virtual void ReplyToApplicationShouldTerminate(bool shouldTerminate) { if (shouldTerminate) _stop = true; }
        public virtual NSWindow[] Windows { get { lock (_windows) return _windows.ToArray(); } }
        internal void AddWindow(NSWindow window) { lock (_windows) if (!_windows.Contains(window)) _windows.Add(window); }
        internal void RemoveWindow(NSWindow window) { lock (_windows) _windows.Remove(window); }
        public virtual NSWindow KeyWindow => Windows.LastOrDefault(w => w.IsKeyWindow);
        public virtual NSWindow MainWindow => KeyWindow;
        public virtual NSWindow ModalWindow { get; private set; }
        int _modalResponse;
        bool _modalStop;
        /// <summary>Runs the posted work until StopModal or AbortModal (at once when no loop runs).</summary>
        public virtual nint RunModalForWindow(NSWindow theWindow)
        {
            ModalWindow = theWindow;
            theWindow?.MakeKeyAndOrderFront(this);
            _modalStop = false;
            if (MainThreadQueue.IsRunning) MainThreadQueue.Run(() => _modalStop || _stop);
            ModalWindow = null;
            return _modalResponse;
        }
        public virtual void StopModal() { _modalResponse = -1000; _modalStop = true; }
        public virtual void StopModalWithCode(nint returnCode) { _modalResponse = (int)returnCode; _modalStop = true; }
        public virtual void AbortModal() { _modalResponse = -1001; _modalStop = true; }
        public virtual void ActivateIgnoringOtherApps(bool flag) => Active = true;
        public virtual bool Active { get; private set; }
        public virtual void Hide(NSObject sender) => Active = false;
        public virtual void Unhide(NSObject sender) { }
        public virtual void RequestUserAttention(NSRequestUserAttentionType requestType) { }
        public virtual NSApplicationActivationPolicy ActivationPolicy { get; set; }
        public virtual bool SetActivationPolicy(NSApplicationActivationPolicy activationPolicy) { ActivationPolicy = activationPolicy; return true; }
        public virtual NSMenu MainMenu { get; set; }
        public virtual NSImage ApplicationIconImage { get; set; }
        public virtual NSDockTile DockTile { get; } = new NSDockTile();
        public virtual NSAppearance Appearance { get; set; }
        public virtual NSAppearance EffectiveAppearance => Appearance ?? NSAppearance.CurrentAppearance;
        public virtual NSEvent CurrentEvent { get; internal set; }
        public virtual bool SendAction(Selector theAction, NSObject theTarget, NSObject sender) => theAction?.TryInvoke(theTarget, sender) ?? false;
        public virtual void OrderFrontStandardAboutPanel(NSObject sender) { }
        public virtual void RegisterServicesMenubarTypes(string[] sendTypes, string[] returnTypes) { }
        public virtual NSObject ServicesProvider { get; set; }
        public virtual bool IsRunning => MainThreadQueue.IsRunning;
        public virtual void DisableRelaunchOnLogin() { }
        public virtual void EnableRelaunchOnLogin() { }
    }
}
