// Stands in for Xamarin.Mac AppKit.NSOpenPanel, AppKit (macOS UI framework).
using System;
using System.IO;
using Foundation;

namespace AppKit
{
    public class NSOpenPanel : NSSavePanel
    {
        public NSOpenPanel() { }
        public virtual bool CanChooseFiles { get; set; } = true;
        public virtual bool CanChooseDirectories { get; set; }
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual NSUrl[] Urls { get => Url == null ? new NSUrl[0] : new[] { Url }; }
        public virtual string Directory { get => DirectoryUrl?.Path; set => DirectoryUrl = value == null ? null : NSUrl.FromFilename(value); }
    }
}
