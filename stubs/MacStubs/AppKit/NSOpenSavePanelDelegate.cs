// Stands in for Xamarin.Mac AppKit.NSOpenSavePanelDelegate, AppKit (macOS UI framework).
using System;
using Foundation;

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
