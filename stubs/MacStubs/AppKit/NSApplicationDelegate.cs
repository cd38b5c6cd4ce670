// Stands in for Xamarin.Mac AppKit.NSApplicationDelegate, AppKit (macOS UI framework): the delegate's callbacks, called by NSApplication.Run and Terminate.
using System;
using Foundation;

namespace AppKit
{
    public class NSApplicationDelegate : NSObject, INSApplicationDelegate
    {
        public NSApplicationDelegate() { }
        public virtual void WillFinishLaunching(NSNotification notification) { }
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual void DidBecomeActive(NSNotification notification) { }
        public virtual void DidResignActive(NSNotification notification) { }
        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
        public virtual void OpenUrls(NSApplication application, NSUrl[] urls) { }
        public virtual bool OpenFile(NSApplication sender, string filename) => false;
        public virtual void OpenFiles(NSApplication sender, string[] filenames) { }
        public virtual NSMenu ApplicationDockMenu(NSApplication sender) => null;
        public virtual void ScreenParametersChanged(NSNotification notification) { }
    }
}
