// Stands in for Xamarin.Mac AppKit.NSOpenSavePanelDelegate, AppKit (macOS UI framework).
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
    public class NSOpenSavePanelDelegate : NSObject, INSOpenSavePanelDelegate
    {
    public virtual bool ShouldEnableUrl(NSSavePanel panel, NSUrl url) => true;
    public virtual bool ValidateUrl(NSSavePanel panel, NSUrl url, out NSError outError) { outError = null; return true; }
    public virtual void DidChangeToDirectory(NSSavePanel panel, NSUrl newDirectoryUrl) { }
    public virtual void SelectionDidChange(NSSavePanel panel) { }
    }
}
