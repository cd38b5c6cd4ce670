// Stands in for Xamarin.Mac AppKit.NSApplicationDelegate, AppKit (macOS UI framework): the delegate's callbacks, called by NSApplication.Run and Terminate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using CoreFoundation;
using CoreAnimation;
using WebKit;
using CoreImage;
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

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
