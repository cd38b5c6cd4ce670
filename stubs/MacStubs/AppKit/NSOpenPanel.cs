// Stands in for Xamarin.Mac AppKit.NSOpenPanel, AppKit (macOS UI framework).
using System;
using System.Linq;
using System.IO;
using Foundation;

namespace AppKit
{
    public class NSOpenPanel : NSSavePanel
    {
        public NSOpenPanel() { }
        public static NSOpenPanel OpenPanel => new NSOpenPanel();
        public virtual bool CanChooseFiles { get; set; } = true;
        public virtual bool CanChooseDirectories { get; set; }
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual bool ResolvesAliases { get; set; } = true;
        public virtual NSUrl[] Urls { get => Url == null ? new NSUrl[0] : new[] { Url }; }
        public virtual string[] Filenames => Urls.Select(u => u.Path).ToArray();
        public virtual string Directory { get => DirectoryUrl?.Path; set => DirectoryUrl = value == null ? null : NSUrl.FromFilename(value); }
    }
}
